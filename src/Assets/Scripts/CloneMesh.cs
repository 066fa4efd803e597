/*
 * Copies the shared meshes of a referenced MeshFilter and MeshCollider onto this object's own
 * components, so both use the same Mesh assets. It runs in edit mode too, and OnValidate repeats
 * the copy whenever inspector values change.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CloneMesh : MonoBehaviour {

	public MeshFilter meshFilter;
	public MeshCollider meshCollider;
	private MeshFilter _myMeshFilter;
	private MeshCollider _myMeshCollider;

	private void Start() {
		if (meshFilter != null) {
			_myMeshFilter = GetComponent<MeshFilter>();
			if (_myMeshFilter != null) {
				_myMeshFilter.sharedMesh = meshFilter.sharedMesh;
			}
		}
		if (meshCollider != null) {
			_myMeshCollider = GetComponent<MeshCollider>();
			if (_myMeshCollider != null) {
				_myMeshCollider.sharedMesh = meshCollider.sharedMesh;
			}
		}
	}

	void OnValidate() {
		Start();
	}

	private void FixedUpdate() {
	}

	/// <summary>
	/// Does nothing until Start has found this object's own MeshCollider.
	/// </summary>
	public void UpdateMeshCollider() {
		if (meshCollider != null && _myMeshCollider != null) {
			_myMeshCollider.sharedMesh = meshCollider.sharedMesh;
		}
	}

}

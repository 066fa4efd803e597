/*
 * Applies SortOrder to the mesh renderer's sorting order; OnValidate reruns this so that inspector
 * edits show in the editor.
 */
using UnityEngine;

public class MaterialSortOrder : MonoBehaviour
{
    public int SortOrder;
    MeshRenderer meshRenderer;

    void Awake()
    {
        meshRenderer = GetComponent<MeshRenderer>();

        if (meshRenderer != null)
            meshRenderer.sortingOrder = SortOrder;
    }

    void OnValidate()
    {
        Awake();
    }
}

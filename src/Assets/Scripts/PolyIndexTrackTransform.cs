/*
 * Keeps one point of a RugsPoly at a tracked transform's position plus an offset, converted into
 * this object's local space when transformToLocal is set; LateUpdate moves the point only when the
 * tracked position has changed since the last move.
 */
using UnityEngine;

public class PolyIndexTrackTransform : MonoBehaviour
{
	public int index;
	public RugsPoly poly;
	public Transform trackThis;
	public Vector3 offset;
	Vector3 lastPosition;
	public bool transformToLocal;
	
	void Start () {
		if (poly == null)
		{
			poly = GetComponent<RugsPoly>();
		}
	}
	
	void LateUpdate () {
		if (trackThis.position != lastPosition)
		{
			if (transformToLocal)
			{
				poly.MovePointTo(transform.InverseTransformPoint(trackThis.position+offset), index);
			}
			else
			{
				poly.MovePointTo(trackThis.position+offset, index);
			}
			lastPosition = trackThis.position;
		}
	}
}

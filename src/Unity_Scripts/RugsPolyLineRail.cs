/*
 * Draws a rail from two line renderers taken from this object or its children. Start, MovePointTo
 * and NotifyChanged each refresh both references first. MovePointTo and NotifyChanged then run the
 * base update and rebuild the second renderer with the normal offset negated.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class RugsPolyLineRail : RugsPolyLine
{

	public int sortOrder2 = 0;
	
    public LineRenderer _lineRenderer2;

	void Start ()
	{
        FindComponents();
        if (_lineRenderer2 != null)
		{
			_lineRenderer2.sortingOrder = sortOrder2;
			lineRenderer.sortingOrder = sortOrder;
		}	
	}

    public override void MovePointTo(Vector3 newPos, int index)
    {
        FindComponents();
        base.MovePointTo(newPos, index);
        if (_lineRenderer2 != null)
        {
            Regenerate(-_normalOffset, _lineRenderer2);
        }
    }

    public override void NotifyChanged()
    {

        FindComponents();
        base.NotifyChanged();
        if (_lineRenderer2 != null)
        {
            Regenerate(-_normalOffset, _lineRenderer2);
        }
    }

    void FindComponents()
    {
        LineRenderer[] vRends = GetComponentsInChildren<LineRenderer>();
        // Any count other than two logs an error and leaves both renderer fields as they were.
        if (vRends.Length == 2)
        {
            _lineRenderer = vRends[0];
            _lineRenderer2 = vRends[1];
        }
        else
        {
            Debug.LogError("You need to add two line renderers to this object or it's children");
        }
    }
}

/*
 * Forwards Unity's mouse callbacks for this object's collider to four public delegates. Each
 * callback passes the object itself, so one handler can serve many menu items, and invokes its
 * delegate only when something is subscribed.
 */
using UnityEngine;
using Rugs;
using UnityEngine.EventSystems;

public class PoolPanicMenuItem : MonoBehaviour
{
	public delegate void PPMouseEvent(GameObject me);
	public PPMouseEvent DelegateOnMouseEnter;
	public PPMouseEvent DelegateOnMouseExit;
	public PPMouseEvent DelegateOnMouseDown;
	public PPMouseEvent DelegateOnMouseUp;
	void Start()
	{
	}
	
	void Update()
	{
	}
	
	/// <summary>
	/// On destruction, every handler is removed from each delegate, so the delegates stop
	/// referencing their subscribers. GetInvocationList returns a separate array, which is why
	/// removing handlers inside the loop is allowed.
	/// </summary>
	void OnDestroy()
	{
		if (DelegateOnMouseEnter != null)
        {
            foreach (PPMouseEvent p in DelegateOnMouseEnter.GetInvocationList())
            {
                DelegateOnMouseEnter -= p;
            }
        }
        if (DelegateOnMouseExit != null)
        {
            foreach (PPMouseEvent p in DelegateOnMouseExit.GetInvocationList())
            {
                DelegateOnMouseExit -= p;
            }
        }
        if (DelegateOnMouseUp != null)
        {
            foreach (PPMouseEvent p in DelegateOnMouseUp.GetInvocationList())
            {
                DelegateOnMouseUp -= p;
            }
        }
        if (DelegateOnMouseDown != null)
        {
            foreach (PPMouseEvent p in DelegateOnMouseDown.GetInvocationList())
            {
                DelegateOnMouseDown -= p;
            }
        }
	}
	
	void OnMouseEnter()
	{
		if (DelegateOnMouseEnter != null)
		{
			DelegateOnMouseEnter(gameObject);
		}
	}
	
	void OnMouseExit()
	{
		if (DelegateOnMouseExit != null)
		{
			DelegateOnMouseExit(gameObject);
		}
	}
	
	void OnMouseDown()
	{
		if (DelegateOnMouseDown != null)
		{
			DelegateOnMouseDown(gameObject);
		}
	}
	
	void OnMouseUp()
	{
		if (DelegateOnMouseUp != null)
		{
			DelegateOnMouseUp(gameObject);
		}
	}
}

/*
 * Scrolls a vertical ScrollRect so the selected UI element beneath it stays in view. Update polls
 * the current selection and, when it changes to a descendant of this object, OnUpdateSelected
 * compares the element's top and bottom with the visible window; if the element sticks out, it
 * moves normalizedPosition so the element sits inside with a margin of 30% of its height.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
 
public class EventSensitiveScrollRect : MonoBehaviour, IUpdateSelectedHandler {
	ScrollRect sr;
	static float SCROLL_MARGIN = 0.3f;
	// margin before scrolling, as percentage of item height
	BaseEventData bed;
	GameObject previousSelectedObject;

	void Start(){
		bed = new BaseEventData(EventSystem.current);
	}

	void Update(){
		if(bed.selectedObject != previousSelectedObject){
			if(bed.selectedObject != null && bed.selectedObject.transform.IsChildOf(this.transform)){
				OnUpdateSelected(bed);
				previousSelectedObject = bed.selectedObject;
				
			}
		}
	}
 
	public void Awake() {
		sr = gameObject.GetComponent<ScrollRect>();
	}
 
	public void OnUpdateSelected(BaseEventData eventData) {
		float contentHeight = sr.content.rect.height;
		float viewportHeight = sr.viewport.rect.height;
 
		float selectedElementPosition = eventData.selectedObject.transform.localPosition.y;
		float selectedElementTop =
			selectedElementPosition + (eventData.selectedObject.GetComponent<RectTransform>().rect.height / 2);
		float selectedElementBottom =
			selectedElementPosition - (eventData.selectedObject.GetComponent<RectTransform>().rect.height / 2);
 
		// Visible window in content coordinates: with content 1000, viewport 200 and normalized y
		// 0.5, the bottom is 400-1000 = -600 and the top -400.
		float viewportBottomY = (contentHeight - viewportHeight) *
			sr.normalizedPosition.y - contentHeight;
		float viewportTopY = viewportBottomY + viewportHeight;
 
		float newContentPosition;
 
		if (selectedElementTop > viewportTopY) {
			newContentPosition = selectedElementTop - viewportHeight + eventData.selectedObject.GetComponent<RectTransform>().rect.height * SCROLL_MARGIN;
		}
		else if (selectedElementBottom < viewportBottomY) {
			newContentPosition = selectedElementBottom - eventData.selectedObject.GetComponent<RectTransform>().rect.height * SCROLL_MARGIN;
		}
		else {
			return;
		}
 
		// Inverts the formula above: with those numbers, a new bottom of -700 gives
		// (-700+1000)/800 = 0.375, clamped to 0..1.
		float normalizedNewContentPosition = (newContentPosition + contentHeight) / (contentHeight - viewportHeight);
		sr.normalizedPosition = new Vector2(0, Mathf.Clamp01(normalizedNewContentPosition));
	}
}

/*
 * Swaps this sprite's sorting order between a behind value and a raised in-front value, depending
 * on whether the white ball's y is above or below this object's y plus offsetY.
 */
using UnityEngine;

public class MapToggleInfrontBehindBasedOnWhiteBall : MonoBehaviour {

    SpriteRenderer sr;
    public float offsetY = 0f;
    bool infront;
    int behindIndex;
    int infrontIndex = 600;


	// Use this for initialization
	void Start () {
        sr = GetComponent<SpriteRenderer>();

        // Orders of 100 or more fall back to 2, so the in-front order stays near 600; for example,
        // an order of 5 sorts at 605 when in front.
        if(sr.sortingOrder < 100)
        {
            behindIndex = sr.sortingOrder;
        }
        else
        {
            behindIndex = 2;
        }

	}
	
	// Update is called once per frame
	void Update () {

        // While the ball cannot walk, the current order stays frozen.
        if (WorldWhiteBallController.instance.canWalk == false)
        {
            return;
        }


        if (infront)
        {
            if (WorldWhiteBallController.instance.transform.position.y < transform.position.y + offsetY)
            {
                infront = false;
                sr.sortingOrder = behindIndex;
            }
        }
        if (!infront)
        {
            if (WorldWhiteBallController.instance.transform.position.y > transform.position.y + offsetY)
            {
                infront = true;
                sr.sortingOrder = infrontIndex + behindIndex;

            }
        }
	
	}
}

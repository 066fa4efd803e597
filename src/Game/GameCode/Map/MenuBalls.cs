/*
 * Makes a menu ball hop with a jump sprite when something enters its trigger, then land back at
 * its start height. LateUpdate keeps its rotation fixed.
 */
using UnityEngine;
using System.Collections;

public class MenuBalls : MonoBehaviour
{
    Vector3 tv;
    float startY;
    float fallSpeed;
    WaitForFixedUpdate myWaitForFixedUpdate;
    float jumpVel;
    bool jumping;
    public SpriteRenderer sr;
    public Sprite jumpSprite;
    Sprite originalSprite;

    // Use this for initialization
    void Start()
    {
        startY = transform.localPosition.y;
        myWaitForFixedUpdate = new WaitForFixedUpdate();
    }

    /// <summary>
    /// Each fixed step adds jumpVel·dt·0.2 to the height, while fallSpeed grows by 0.3·dt and is
    /// subtracted from jumpVel. The hop therefore rises, then drops below startY, which ends the
    /// loop. Example with dt 0.02: the first step climbs 0.004 and jumpVel falls to 0.994.
    /// </summary>
    IEnumerator Jump()
    {
        jumping = true;
        fallSpeed = 0f;
        jumpVel = 1f;
        tv = transform.localPosition;
        tv.y = startY + jumpVel * Time.deltaTime;
        originalSprite = sr.sprite;
        sr.sprite = jumpSprite;
        while (tv.y >= startY)
        {
            transform.localPosition = tv;
            tv.y += jumpVel * Time.deltaTime * 0.2f;
            fallSpeed += Time.deltaTime * 0.3f;
            jumpVel -= fallSpeed;
            yield return myWaitForFixedUpdate;
        }
        tv.y = startY;
        transform.localPosition = tv;
        sr.sprite = originalSprite;
        jumping = false;
    }

    void OnTriggerEnter(Collider col)
    {
        if (!jumping)
            StartCoroutine(Jump());
    }

    void SlowCorrectWayToDoIt()
    {
        tv = Vector3.zero;
    }

    void LateUpdate()
    {
        transform.rotation = Quaternion.identity;
    }
}

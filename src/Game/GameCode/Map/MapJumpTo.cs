/*
 * Makes the white ball jump to the point held by this object's first child when it enters the
 * trigger while under control. The flight time is the straight-line distance divided by jumpSpeed,
 * and control returns when that time runs out.
 */
using UnityEngine;

public class MapJumpTo : MonoBehaviour
{
    public float jumpSpeed = 3;
    public float jumpHeight = 3;

    float jumpTime;
    float currentJumpTime;
    Vector3 distance;
    bool jump;
    Vector3 tv;
    Transform jumpToPoint;

    // Use this for initialization
    void Start()
    {
        jumpToPoint = transform.GetChild(0);
        // Raises the landing point by a fixed amount, applied once in Start.
        jumpToPoint.position += Vector3.up * 0.335f;
    }

    // Update is called once per frame
    void Update()
    {

        if (jump)
        {
            currentJumpTime += Time.deltaTime;
            if (currentJumpTime >= jumpTime)
            {
                currentJumpTime = jumpTime;
                jump = false;
                WorldWhiteBallController3D.instance.disableControl = false;
            }

            tv = WorldWhiteBallController3D.instance.transform.position;
            tv.y = jumpToPoint.position.y;
            // Height is reset to the target's height each frame before the arc is added, so the
            // arc never builds up. Example: distance 6 and jumpSpeed 3 give jumpTime 2; at 1
            // second, sin(π/2)=1 puts the ball jumpHeight above the target height.
            WorldWhiteBallController3D.instance.transform.position =
                Vector3.MoveTowards(tv, jumpToPoint.position, jumpSpeed * Time.deltaTime) +
                Vector3.up * Mathf.Sin(currentJumpTime / jumpTime * Mathf.PI) * jumpHeight;
        }

    }

    void OnTriggerEnter(Collider col)
    {
        if (col == WorldWhiteBallController3D.instance.collider && !WorldWhiteBallController3D.instance.disableControl)
        {
            distance = jumpToPoint.position - WorldWhiteBallController3D.instance.transform.position;
            jumpTime = distance.magnitude / jumpSpeed;
            currentJumpTime = 0;
            WorldWhiteBallController3D.instance.disableControl = true;
            WorldWhiteBallController3D.instance.anim.Play("Jump");
            jump = true;
        }
    }

}

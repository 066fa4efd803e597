/*
 * A map prayer point that shows how many level-completion points are unspent and lets the white
 * ball spend them. The count refreshes when the point becomes visible; at zero the text hides and
 * any post shows its off sprite. Entering with points available runs a timed sequence: control is
 * locked, the pray animation and sound play, points start going to the tower and a flare launches.
 * Then every point turns off, and control returns once the camera is back on the player. A point
 * without a post acts as the centre pin.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Rugs;


public class SpiralGardenPrayPoint : MonoBehaviour
{
    public TextMeshPro textField;
    public SpriteRenderer post;
    public Sprite postOffSprite;

    /// <summary>
    /// After the sequence sets this, every instance's Update turns itself off in the next frame. In
    /// the frame after that, an instance that did so clears the flag again.
    /// </summary>
    private static bool TurnOffAll = false;

    private Sprite postOnSprite;
    /// <summary>
    /// Starting at -1 makes the first UpdateTextField always apply its state, even for a count of
    /// zero.
    /// </summary>
    private int currentCount = -1, newCount;
    private Vector3 tv; 
    private bool usedThisLoad = false, turnedOffThisUpdate = false, isCentrePin; 

    void Awake()
    {
        if (post != null)
        {
            postOnSprite = post.sprite; 
            isCentrePin = false; 
        }
        else
            isCentrePin = true;
    }

    void Start()
    {
    }

    void OnBecameVisible()
    {
        UpdateTextField();
    }

    void UpdateTextField()
    {
        newCount = GameController.Instance.saveData.levelCompleteCount - GameController.Instance.saveData.levelCompletePointsUsed;

        if (newCount != currentCount)
        {
            currentCount = newCount;

            if (currentCount == 0)
            {
                TurnOff();
            }
            else
            {
                if(post!=null)
                    post.sprite = postOnSprite;

                textField.enabled = true;
                textField.text = currentCount.ToString();
            }
        }
    }

    void TurnOff()
    {
        textField.enabled = false;

        if (post != null)
            post.sprite = postOffSprite;
    }

    // Update is called once per frame
    void Update()
    {   
        if(turnedOffThisUpdate)
        {
            TurnOffAll = false; 
            turnedOffThisUpdate = false;
        } 
        else if(TurnOffAll)
        {
            TurnOff();
            turnedOffThisUpdate = true; 
        }       
    }

    void OnTriggerEnter(Collider other)
    { 
        // usedThisLoad allows one prayer per instance. currentCount > 0 also requires the count to
        // have been read at least once, which happens when the point becomes visible.
        if (currentCount > 0 && other == WorldWhiteBallController3D.instance.sphereCollider && !usedThisLoad)
        {
            usedThisLoad = true;
            StartCoroutine(SendingPointsSequnce()); 
        }
    }




    IEnumerator SendingPointsSequnce()
    {
        WorldWhiteBallController3D.instance.disableControl = true;
        WorldWhiteBallController3D.instance.anim.Play("Pray");

        float wait = 0.35f;

        while(wait>0)
        {
            yield return null;
            wait -= Time.deltaTime;
        }

        SFXController.Play("PRAYSTATION_START", WorldWhiteBallController3D.instance.audioSource);

        wait = 1.65f;

        while(wait>0)
        {
            yield return null;
            wait -= Time.deltaTime;
        }

        MapTowerManager.instance.StartSendingPoints(isCentrePin);

        if(post != null)
            tv = post.transform.position + Vector3.up * 0.4f;
        else
            tv =  transform.position;

        FlareFromLevelMarkerToCenter.Create(tv, MapTowerPin.instance.pinTopTransform.gameObject, 3); 

        wait = 2;

        while(wait>0)
        {
            yield return null;
            wait -= Time.deltaTime;
        }

        TurnOffAll = true; 

        while(MapCameraController1.Instance.currentTarget != MapCameraController1.Instance.player)
        { 
            yield return null; 
        }

        WorldWhiteBallController3D.instance.disableControl = false;

        UpdateTextField();
    }
}

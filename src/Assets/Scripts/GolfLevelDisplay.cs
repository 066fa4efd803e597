/*
 * Shows the golf story mode scorecard on TextMesh rows: shots and time for each hole, coloured
 * with rich-text tags, plus a total for each. Start builds the texts once. When a LevelController
 * exists, it also aims the camera at this object and starts the 3-2-1 countdown, which activates
 * the balls on Go. After 2.5 seconds it then refreshes the texts every half second. UpdateTexts
 * reads finished holes from StoryGolfMode's static shot and time arrays, then appends the hole in
 * progress from the white ball and the mode's start time. Both StringBuilders are reused for every
 * row and cleared after each text is written.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Rugs.XNet.Utility;
using System.Text;

public class GolfLevelDisplay : MonoBehaviour
{
    /// <summary>
    /// Handed to CameraManager as its solo target so the camera frames this display.
    /// </summary>
    SphereCollider cameraFocus;

    public TextMesh[] shotText;
    public TextMesh[] shotTotalText;
    public TextMesh[] timeTotalText;
    public TextMesh[] timeText;
    /// <summary>
    /// Rich-text colour tags: gold is used for totals within the limit, green for holes within the
    /// limit, and red for anything over it.
    /// </summary>
    string colourGoodStart;
    string colourBadStart;
    string colourStart;
    string colourEnd;

    private CountDown321Canvas countdownTimer;

    /// <summary>
    /// Reused on every refresh instead of building new strings, with an initial capacity of 64
    /// characters.
    /// </summary>
    StringBuilder stringBuilderShots = new StringBuilder(64);
    StringBuilder stringBuilderTime = new StringBuilder(64);

    /// <summary>
    /// OnDestroy unregisters this id only when it holds something other than NET_ID_NULL.
    /// </summary>
    ushort netObjectId = NetworkObjID.NET_ID_NULL;
    ushort lastPktSequence;

    void Start()
    {
        cameraFocus = GetComponent<SphereCollider>();
        countdownTimer = GetComponentInChildren<CountDown321Canvas>();
        colourStart = "<color=#FFC300>";
        colourGoodStart = "<color=#009900>";
        colourBadStart = "<color=#990000>";
        colourEnd = "</color>";

        // Without a LevelController there is no camera focus, countdown or periodic refresh, and
        // the texts are built only once by the next call.
        if(LevelController.instance != null)
        {
            EndStartFocus();
        }
        UpdateTexts();
    }

    public void OnDestroy()
    {
        if (netObjectId != NetworkObjID.NET_ID_NULL)
        {
            NetLobbyManager.GetInstance().UnregisterNetObject(netObjectId);
            netObjectId = NetworkObjID.NET_ID_NULL;
        }
    }

    public void EndStartFocus()
    {
        CameraManager.instance.SetSoloTarget(cameraFocus);
        countdownTimer.StartCountDown(false);
        // The cast needs the level's mode to be a StoryGolfMode; any other mode throws
        // InvalidCastException.
        StoryGolfMode t = (StoryGolfMode)LevelController.instance.Mode;
        // Balls are activated only when the countdown raises its Go notification, not when the
        // countdown starts.
        countdownTimer.NotifyGo += t.ActivateBalls;
        StartCoroutine(EndStartFocusCR());
    }
    
    IEnumerator EndStartFocusCR()
    {
        // Counts down by the frame's deltaTime, so the first periodic refresh comes about 2.5
        // seconds after the countdown starts.
        float delayTime = 2.5f;
        while(delayTime > 0.0f)
        {
            yield return null;
            delayTime -= Time.deltaTime;
        }

        // Never exits, so it refreshes every 0.5 seconds until the coroutine is stopped or the
        // object is destroyed.
        while (true)
        {
            UpdateTexts();
            delayTime = 0.5f;
            while (delayTime > 0.0f)
            {
                yield return null;
                delayTime -= Time.deltaTime;
            }
        }
    }

    void UpdateTexts()
    {
        int totalShots = 0;
        float totalTime = 0;
        
        stringBuilderShots.Length = 0;
        stringBuilderTime.Length = 0;

        int shots;
        float time;

        // Counts the finished holes to list. With no LevelController all 9 holes are listed.
        int nHoles = GameController.Instance.LastPlayedLevel;

        if(LevelController.instance == null)
        {
            nHoles = 9;
        }


        // Only the first row is filled. Every other row is blanked by the next assignments and
        // then skipped.
        int nPlayers = 1;


        for (int p = 0; p < shotText.Length; p++)
        {

            shotText[p].text = timeText[p].text = timeTotalText[p].text = shotTotalText[p].text = string.Empty;

            if(p >= nPlayers)
            {
                continue;
            }

            for (int i = 0; i < nHoles; i++)
            {

                // If the static arrays have not been created, each finished hole shows as 0 shots
                // and 00:00.
                if (StoryGolfMode.playerShots != null)
                {
                    shots = StoryGolfMode.playerShots[p, i];
                    time = StoryGolfMode.playerTimes[p, i];
                }
                else
                {
                    shots = 0;
                    time = 0;
                }


                // A hole in 3 shots or fewer is green and more is red; a time of 30 seconds or
                // less is green and more is red.
                if (shots <= 3)
                {
                    stringBuilderShots.Append(colourGoodStart);
                }
                else
                {
                    stringBuilderShots.Append(colourBadStart);
                }

                if (time <= 30)
                {
                    stringBuilderTime.Append(colourGoodStart);
                }
                else
                {
                    stringBuilderTime.Append(colourBadStart);
                }

                // The tab that separates columns goes inside the colour tag, which is closed
                // afterwards.
                stringBuilderShots.Append(shots.ToString()).Append("\t");
                stringBuilderTime.Append(GetFormattedTime(time)).Append("\t");

                stringBuilderShots.Append(colourEnd);
                stringBuilderTime.Append(colourEnd);

                totalShots += shots;
                totalTime += time;
            }




            // Adds the hole in progress when fewer than 9 holes are finished. With LastPlayedLevel
            // 2, two holes come from the arrays and a third column shows the live count; with 9,
            // nothing is added.
            if (nHoles >= 0 && nHoles < 9)
            {
                shots = WhiteBallController.P1.ShotsTaken;

                StoryGolfMode sgm = null;
                if(LevelController.instance != null)
                {
                    sgm = (StoryGolfMode)LevelController.instance.Mode;
                    // Live time for the current hole, measured from the mode's startTime.
                    time = Time.timeSinceLevelLoad - ((StoryGolfMode)LevelController.instance.Mode).startTime;
                }
                else
                {
                    time = 0.0f;
                }

                if (shots <= 3)
                {
                    stringBuilderShots.Append(colourGoodStart);
                }
                else
                {
                    stringBuilderShots.Append(colourBadStart);
                }

                if (time <= 30)
                {
                    stringBuilderTime.Append(colourGoodStart);
                }
                else
                {
                    stringBuilderTime.Append(colourBadStart);
                }

                stringBuilderShots.Append(shots.ToString()).Append("\t");
                stringBuilderTime.Append(GetFormattedTime(time)).Append("\t");

                stringBuilderShots.Append(colourEnd);
                stringBuilderTime.Append(colourEnd);

                totalShots += shots;
                totalTime += time;
            }


            // Writes the per-hole rows, then clears the builders so they can be reused for the
            // totals.
            shotText[p].text = stringBuilderShots.ToString();
            timeText[p].text = stringBuilderTime.ToString();

            stringBuilderShots.Length = 0;
            stringBuilderTime.Length = 0;

            // The limits of 27 shots and 270 seconds are 9 holes times the per-hole limits of 3
            // and 30. Totals within them are gold, otherwise red.
            if (totalShots <= 27)
            {
                stringBuilderShots.Append(colourStart);
            }
            else
            {
                stringBuilderShots.Append(colourBadStart);
            }

            if (totalTime <= 270)
            {
                stringBuilderTime.Append(colourStart);
            }
            else
            {
                stringBuilderTime.Append(colourBadStart);
            }


            stringBuilderShots.Append(totalShots.ToString()).Append(colourEnd);
            stringBuilderTime.Append(GetFormattedTime(totalTime)).Append(colourEnd);

            shotTotalText[p].text = stringBuilderShots.ToString();
            timeTotalText[p].text = stringBuilderTime.ToString();

            stringBuilderShots.Length = 0;
            stringBuilderTime.Length = 0;

            // Resets the sums so the next row starts from zero.
            shots = 0;
            time = 0;
            totalShots = 0;
            totalTime = 0;
        }
    }

    /// <summary>
    /// Floors both minutes and seconds, so 125.7 gives floor(2.095)=2 and 125 % 60 = 5, shown as
    /// "02:05".
    /// </summary>
    string GetFormattedTime(float time)
    {
        return string.Format("{0:#00}:{1:00}",
                Mathf.Floor(time / 60),
                Mathf.Floor(time) % 60);
    }

    void Update()
    {

    }

    /// <summary>
    /// Sets the camera's solo target, then waits 4 seconds with nothing after the wait.
    /// </summary>
    IEnumerator FocusCameraCR()
    {
        CameraManager.instance.SetSoloTarget(cameraFocus);
        yield return new WaitForSeconds(4.0f);
    }


    /// <summary>
    /// Refreshes the texts every 0.5 seconds of scaled time using WaitForSeconds.
    /// </summary>
    IEnumerator UpdateTextsCR()
    {
        while (true)
        {
            UpdateTexts();
            yield return new WaitForSeconds(0.5f);
        }
    }
}

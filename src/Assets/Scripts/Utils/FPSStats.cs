/*
 * Measures frame rate over a fixed sampling interval. For a limited number of intervals it builds
 * a text report of camera zoom, frame rate and per-loop timing, then posts that report with system
 * details and quits the application. Update and FixedUpdate only add to counts and delta sums, and
 * the FPS coroutine reads and clears them at the end of each interval. Start must run first,
 * because it caches the CameraController the report reads and starts the coroutine. Report lines
 * collect in reportTxt until the last one starts postReport.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FPSStats : MonoBehaviour
{
	/// <summary>
	/// Whole frames per second from the most recent interval, rounded; it stays 0 until the first
	/// interval ends.
	/// </summary>
	public int FramesPerSec { get; protected set; }

	/// <summary>
	/// Length of each sampling interval in seconds of scaled game time, because it is passed to
	/// WaitForSeconds.
	/// </summary>
	public float frequency = 1f;

	/// <summary>
	/// These loop counts cover the current interval only; the coroutine sets them back to zero
	/// after every sample.
	/// </summary>
	int updateFramesThisSecond;
	int fixedUpdateFramesThisSecond;

    void Start()
	{
		// GetComponent gives null if no CameraController is on this GameObject, and the report
		// step reads its zoom fields.
		camCon = GetComponent<CameraController>();
		fixedUpdateFramesThisSecond = updateFramesThisSecond = 0;
		unscaledDeltaTimeFixedUpdate = unscaledDeltaTimeUpdate = deltaTimeFixedUpdate = deltaTimeUpdate = 0;
		currentReportUpdateLoop = currentReportSubmitLoop = 0;
        StartCoroutine(FPS());

		Debug.Log(GetSystemReport());
	}

	float deltaTimeUpdate;
	float deltaTimeFixedUpdate;
	float unscaledDeltaTimeUpdate;
	float unscaledDeltaTimeFixedUpdate;

	void FixedUpdate()
	{
		fixedUpdateFramesThisSecond++;
		// Inside FixedUpdate, Unity returns the fixed timestep from Time.deltaTime, so the later
		// average follows that setting rather than frame time.
		deltaTimeFixedUpdate += Time.deltaTime;
		unscaledDeltaTimeFixedUpdate += Time.unscaledDeltaTime;
	}

	void Update()
	{
		updateFramesThisSecond++;
		deltaTimeUpdate += Time.deltaTime;
		unscaledDeltaTimeUpdate += Time.unscaledDeltaTime;
	}

	/// <summary>
	/// With these defaults and frequency 1, a line is added after intervals 2, 4, 6, 8 and 10, and
	/// the fifth line starts the post.
	/// </summary>
	public int updateReportEvery = 2;
	public int submitReportAfter = 5;

	int currentReportUpdateLoop = 0;
	int currentReportSubmitLoop = 0;

	string reportTxt = string.Empty;

	CameraController camCon;


    private System.Collections.IEnumerator FPS()
    {
        while (true)
        {
            var lastFrameCount = Time.frameCount;
            var lastTime = Time.realtimeSinceStartup;

            // Elapsed time is measured again in real time below, so the division stays correct
            // even when the time scale stretches this wait; for example, 90 frames over 1.5 s
            // rounds to 60.
            yield return new WaitForSeconds(frequency);

            var timeSpan = Time.realtimeSinceStartup - lastTime;
            var frameCount = Time.frameCount - lastFrameCount;
            FramesPerSec = Mathf.RoundToInt(frameCount / timeSpan);

			currentReportUpdateLoop++;
			// Once currentReportSubmitLoop reaches submitReportAfter this test stays false, so no
			// more lines are added and postReport starts only once.
			if(currentReportUpdateLoop >= updateReportEvery && currentReportSubmitLoop < submitReportAfter)
			{
				currentReportUpdateLoop = 0;
				currentReportSubmitLoop++;
				Debug.Log(currentReportSubmitLoop.ToString());

				reportTxt += "Zoom= " + camCon.zoom.ToString();
				reportTxt += " targetZoom= " + camCon.targetZoom.ToString();
				reportTxt += " extraZoom= " + camCon.extraZoom.ToString() + " fps=";
				// Each average divides a sum by a count from the latest interval alone, because
				// the reset below runs after every sample whether or not a line was written.
				reportTxt += FramesPerSec.ToString()
								  + " updatesThisSecond= " + updateFramesThisSecond.ToString()
				                  + " fixedUpdateFramesThisSecond= " + fixedUpdateFramesThisSecond.ToString()
								  + " updateDeltaFixed= " + (deltaTimeFixedUpdate / fixedUpdateFramesThisSecond).ToString()
				                  + " updateDelta= " + (deltaTimeUpdate / updateFramesThisSecond).ToString()
				                  + " updateDeltaUSFixed " + (unscaledDeltaTimeFixedUpdate / fixedUpdateFramesThisSecond).ToString()
				                  + " updateDeltaUS " + (unscaledDeltaTimeUpdate / updateFramesThisSecond).ToString()
				                  +"\n"
				                  ;

				if (currentReportSubmitLoop == submitReportAfter)
				{
					Debug.Log(reportTxt);
					// Runs as a separate coroutine, so sampling goes on while the request is in
					// flight.
					StartCoroutine(postReport());
				}
			}

			unscaledDeltaTimeFixedUpdate = unscaledDeltaTimeUpdate = deltaTimeFixedUpdate = deltaTimeUpdate = 0;
			updateFramesThisSecond = 0;
			fixedUpdateFramesThisSecond = 0;
        }
    }

    private System.Collections.IEnumerator postReport()
    {

		// Passing false leaves machine name, user name, command line and working directory out of
		// the posted text.
		reportTxt += GetSystemReport(false);
        WWWForm form = new WWWForm();
        form.AddField("data", reportTxt);
        byte[] rawData = form.data;
        string url = "http://reports.example/stuff/sendpuzzle.php";
        WWW www = new WWW(url, rawData);
        // Waits for the request to finish before Application.Quit ends the application; the
        // response is never read.
        yield return www;
        Application.Quit();
    }

    /// <summary>
    /// Builds one string of space-prefixed key=value pairs; Start logs the full form, and
    /// postReport appends the form without the identity fields.
    /// </summary>
    string GetSystemReport(bool withIdentity = true)
    {
        string reportString = string.Empty;

        // Environment is a static class that gets information about current process.
        // Get computer and OS info using the static methods of Environment.
        try
        {
            // Write access to the machine name.
            if (withIdentity) reportString += (" Machine Name=" + Environment.MachineName);
        }
        finally { }
        try
        {
            // Write access to the OS name.
            reportString += (" Operating System=" + Environment.OSVersion);
        }
        finally { }

        // Get the user that the process is running under.
        try
        {
            // Write access to the user name.
            if (withIdentity) reportString += (" User Name=" + Environment.UserName);
        }
        finally { }
        // Get the version of the .NET Framework that is running this process.
        try
        {
            // Write access to the .NET runtime.
            reportString += (" .NET Version=" + Environment.Version);
        }
        finally { }

        // Get the number of processors on the machine.
        try
        {
            // Write access to the processor count.
            reportString += (" CPUCount=" + Environment.ProcessorCount);

        }
        finally { }

        // Get the command line of the current process
        try
        {
            // Write access to the process command line.
            if (withIdentity) reportString += (" Command=" + Environment.CommandLine);
        }
        finally { }

        // Get the current directory of the process.
        try
        {
            // Write access to the working directory.
            if (withIdentity) reportString += (" CWD=" + Environment.CurrentDirectory);

        }
        finally { }

        try
        {
            reportString += (" Runtime=" + Application.platform);

        }
        finally { }

        // Exactly one of the two running-mode markers is appended.
        if (Application.isEditor)
        {
            try
            {
                reportString += (" Running Ineditor");

            }
            finally { }
        }
        else
        {
            try
            {
                reportString += (" Running Inruntime");

            }
            finally { }
        }

        try
        {
            reportString += (" URL=" + Application.absoluteURL);
            reportString += (" Unity:=" + Application.unityVersion);

        }
        finally { }


        try
        {
            reportString += (" graphicsMemorySize=" + SystemInfo.graphicsMemorySize);
            reportString += (" graphicsDeviceName=" + SystemInfo.graphicsDeviceName);
            reportString += (" graphicsDeviceVendor=" + SystemInfo.graphicsDeviceVendor);
            reportString += (" graphicsDeviceVersion=" + SystemInfo.graphicsDeviceVersion);
            reportString += (" graphicsResolution=" + Screen.currentResolution);
            reportString += (" supportsShadows=" + (SystemInfo.supportsShadows ? "supported" : "unsupported"));
            reportString += (" supportsRenderTextures=" + (SystemInfo.supportsRenderTextures ? "supported" : "unsupported"));
            reportString += (" supportsImageEffects=" + (SystemInfo.supportsImageEffects ? "supported" : "unsupported"));
        }
        finally { }

        return reportString;

    }
}

/*
 * Times the ski race for the first white ball. Finishing the ski lift arms the race; moving below
 * StartLine's z starts the clock, and moving below FinishLine's z ends it. Gate errors set
 * errorCount, whose setter turns them into penalty seconds. RaceFinished adds the whole penalty to
 * the final time, checks it against the podiums and keeps the best time. After that, Update drains
 * the penalty into the shown time at 20 seconds per second.
 */
using UnityEngine;

using System;

using Rugs;

using UnityEngine.UI;
using TMPro;

public class LevelSkiRaceController : MonoBehaviour
{
	public Transform StartLine;
	public Transform FinishLine;

	public bool raceStarted;
	public bool readyForRace;
	private bool OnLift;

	public Canvas raceCanvas;
	public Text mainTimeText;
	public Text errorTimeText;

	public TextMeshPro mainDisplay;
	public TextMeshPro mainDisplayTopScore;

	private TimeSpan timeSpan;

	private float raceTime;
	private float raceTimeFinal;
	/// <summary>
	/// Zero means that no best time has been recorded yet.
	/// </summary>
	private float raceTimeBestFinal;

	private int _errorCount;
	public int errorCount
	{
		get {return _errorCount;}
		set
		{
			_errorCount = value;
			// The penalty is recomputed from the count each time; with the default 4 second
			// deduction, 3 errors give 12 seconds.
			errorTime = _errorCount * errorDeduction;
			UpdateErrorTimeDisplay();
		}
	}

	public static LevelSkiRaceController Instance = null;

	public TimedPodiumController podiums;

	public CameraControllerLevel camController;
	
	float errorTime;
	public float errorDeduction = 4;

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		Instance = null;
	}

	public void CheatBronze()
	{
		// Each cheat sets the penalty to zero, so the final time is exactly the value it sets.
		raceTime = 60f;
		errorTime = 0f;
		RaceFinished();
	}

	public void CheatSilver()
	{
		raceTime = 42.0f;
		errorTime = 0f;
		RaceFinished();
	}

	public void CheatGold()
	{
		raceTime = 29.3f;
		errorTime = 0f;
		RaceFinished();
	}

	public void ResetFromSkiLift()
	{
		SkiGate.ResetAllGates();
		raceTime = 0;
		errorCount = 0;
		OnLift = true;
	}

	public void FinishedSkiLift()
	{
		readyForRace = true;
		raceStarted = false;
		raceTime = 0;
		errorCount = 0;
		OnLift = false;
	}

	// Use this for initialization
	void Start()
	{
		LevelController.instance.AddCheat("Finish Bronze", CheatBronze);
		LevelController.instance.AddCheat("Finish Silver", CheatSilver);
		LevelController.instance.AddCheat("Finish Gold", CheatGold);
	}
	
	void RaceFinished()
	{
		LevelController.PlaySound("SKI_RACE_END");

		raceStarted = false;
		readyForRace = false;
		raceTimeFinal = raceTime + errorTime;

		bool newHighScore = podiums.CheckNewScore(raceTimeFinal);

		// Because zero means no best yet, the first finish always sets the best, and later
		// finishes replace it only when they are lower.
		if (raceTimeBestFinal == 0 || raceTimeFinal < raceTimeBestFinal)
		{
			raceTimeBestFinal = raceTimeFinal;
		}

		if (newHighScore)
		{
			LevelController.PlaySound("SKI_RACE_END");
		}

		UpdateMainDisplay();
	}
	
	void StartRace()
	{
		readyForRace = false;
		raceStarted = true;
		UpdateTimeDisplay();

		LevelController.PlaySound("SKI_RACE_START");
	}

	void FixedUpdate()
	{
		if (OnLift)
		{
		}
		else if (!readyForRace && raceStarted)
		{
		}
	}

	void Update ()
	{
		if (raceStarted)
		{
			raceTime += Time.deltaTime;
			UpdateTimeDisplay();
			// The course runs toward lower z. The race ends once the ball's z passes below the
			// finish line, but only while the ball is unfrozen and not following a path.
			if (FinishLine.position.z > BallPerson.WhiteBall1.GetZ()
				&& !BallPerson.WhiteBall1.freeze
				&& !BallPerson.WhiteBall1.polyFollower.active)
			{
				RaceFinished();
			}
		}
		else if (readyForRace)
		{
			if (StartLine.position.z > BallPerson.WhiteBall1.GetZ()
				&& !BallPerson.WhiteBall1.freeze
				&& !BallPerson.WhiteBall1.polyFollower.active)
			{
				StartRace();
			}
		}
		else
		{
			if (errorTime > 0)
			{
				// The penalty drains at 20 s per second into raceTime, and any overshoot is added
				// back to sub so exactly the penalty moves. For example, with errorTime 0.1 and
				// deltaTime 0.02, sub is 0.4, errorTime becomes -0.3, sub becomes 0.1 and raceTime
				// gains 0.1.
				float sub = Time.deltaTime * 20;
				errorTime -= sub;

				if (errorTime < 0)
				{
					sub += errorTime;
					errorTime = 0;
				}

				raceTime += sub;
				UpdateErrorTimeDisplay();
				UpdateTimeDisplay();
			}
		}
	}

	void UpdateMainDisplay()
	{
		// The display shows minutes, seconds and milliseconds, so 75.5 s shows as "01:15:500".
		// TimeSpan.Minutes drops whole hours, so a time of one hour or more wraps.
		timeSpan = TimeSpan.FromSeconds(raceTimeFinal);
		mainDisplay.text = "" + String.Format("{0:D2}:{1:D2}:{2:D3}",
			timeSpan.Minutes,
			timeSpan.Seconds,
			timeSpan.Milliseconds);
		
		timeSpan = TimeSpan.FromSeconds(raceTimeBestFinal);
		mainDisplayTopScore.text = "" + String.Format("{0:D2}:{1:D2}:{2:D3}",
			timeSpan.Minutes,
			timeSpan.Seconds,
			timeSpan.Milliseconds);
	}

	void UpdateTimeDisplay()
	{
		timeSpan = TimeSpan.FromSeconds(raceTime);
		mainTimeText.text = "" + String.Format("{0:D2}:{1:D2}:{2:D3}",
			timeSpan.Minutes,
			timeSpan.Seconds,
			timeSpan.Milliseconds);
	}

	void UpdateErrorTimeDisplay()
	{
		timeSpan = TimeSpan.FromSeconds(errorTime);
		errorTimeText.text = "+ " + String.Format("{0:D2}:{1:D2}:{2:D3}",
			timeSpan.Minutes,
			timeSpan.Seconds,
			timeSpan.Milliseconds);
	}
}

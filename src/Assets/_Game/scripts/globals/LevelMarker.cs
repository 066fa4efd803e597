/*
 * Drives one level's marker on the world map. In Start each marker reads its completion state and
 * joins a static list shared by all markers. If the player has just come back from this level, the
 * marker plays a good or bad outro, may spawn a trophy pop-up, and holds the map camera until
 * NotifyWhiteBallLanded releases it. Trigger enter and exit with the world white ball select the
 * marker, raise sorting orders, play sounds and show or hide trophies. Starting a level takes two
 * calls in order: TriggerLevelTransition first, then NotifyReadyForLevel.
 */
using System.Collections.Generic;
using UnityEngine;

[UnityEngine.SelectionBase]
public class LevelMarker : MonoBehaviour
{
    /// <summary>
    /// Set in OnTriggerEnter and cleared in OnTriggerExit or OnDestroy. HideAllTrophies skips this
    /// marker so its trophies stay open while the ball sits on it.
    /// </summary>
    public static LevelMarker selectedMarker = null;
    Animator anim;


    /// <summary>
    /// While true, FixedUpdate moves the character with the pin each physics step. It is set on
    /// trigger enter and cleared only by NotifyMarkerFullyDown.
    /// </summary>
    internal bool placeWhiteBall;

    public Transform pinTransform;
    public Transform ballTransform;

    /// <summary>
    /// Area and level indices that key every lookup into GameController, GameProperties and the
    /// save data.
    /// </summary>
    [HideInInspector] [SerializeField] public int areaIndex;
    [HideInInspector] [SerializeField] public int levelIndex;
    public bool complete = false;
    /// <summary>
    /// Set in Start when the last level was just completed, and also set on trigger enter. Start
    /// uses it to leave a just-completed marker to its outro rather than snapping it to the
    /// Complete state.
    /// </summary>
    public bool justComplete = false;
    public static LevelMarker lastPlayedMarker;

	/// <summary>
	/// Static, so it outlives scenes. Awake creates it if missing, Start adds the marker and
	/// OnDestroy removes it, so ShowAllTrophies and HideAllTrophies only see live markers.
	/// </summary>
	public static List<LevelMarker> LevelMarkers;
	private bool lastPlayed = false;

	public string FireAnim = "Fire";

	GameObject mainBaseObj;
	GameObject pinObj;
	GameObject pinBallObj;
	SpriteRenderer mainBaseSR;
	SpriteRenderer pinSR;
	SpriteRenderer pinBallSR;

	public AudioClip soundOpen;
	public AudioClip soundClose;
	public AudioClip soundStart;

	public int localIndex;
	AudioSource audioSource;
	
	public float characterTrackingMultiplier = 1f;
	public MapTrophyDisplay mapTrophyDisplay;
	public bool displayTrophies = true;

	[HideInInspector]
	public GamePropertiesLevel levelProperties;

	[HideInInspector]
	public LevelSaveData levelSaveData;

	/// <summary>
	/// True unless the current scene is the Tavern. It decides whether TriggerLevelTransition
	/// starts an async load and how NotifyReadyForLevel finishes it.
	/// </summary>
	bool loadUsingAsync =  true;
	public bool playOutro = true;

	/// <summary>
	/// Holds the character's sorting order from trigger enter so that trigger exit can restore it.
	/// If exit runs without a prior enter, the default 2 is used.
	/// </summary>
	int oldCharacterSortOrder = 2;

	// -------------------------------------------------------------------------------------------
	private void Awake()
	{
		// Awake runs before any Start, so the list exists before the first marker adds itself.
		if (LevelMarkers == null)
		{
			LevelMarkers = new List<LevelMarker>();
		}
	}

	// -------------------------------------------------------------------------------------------
	void Start()
	{

		// Start needs these named children; the pin's first child is taken as the pin ball sprite.
		mainBaseObj = transform.Find("map_marker_cue_0002").gameObject;
		pinObj = transform.Find("map_marker_pin").gameObject;
		pinBallObj = pinObj.transform.GetChild(0).gameObject;
		mainBaseSR = mainBaseObj.GetComponent<SpriteRenderer>();
		pinSR = pinObj.GetComponent<SpriteRenderer>();
		pinBallSR = pinBallObj.GetComponent<SpriteRenderer>();

		placeWhiteBall = false;

		anim = GetComponent<Animator>();

		// Cached once here; isComplete() queries the live state instead.
		complete = GameController.IsLevelComplete(areaIndex, levelIndex);
		justComplete = false;

		LevelMarkers.Add(this);

		// Currently on level, play the outro
		//
		if (GameController.Instance.LastPlayedLevel == levelIndex && 
			 GameController.Instance.LastPlayedArea == areaIndex && 
			 GameController.Instance.PreviousScene == GameController.SceneTypes.Level)
		{
			lastPlayedMarker = this;
			// AlwaysAnimate keeps the outro running even when the marker's renderers are
			// off-screen, where culling could otherwise pause it.
			anim.cullingMode = AnimatorCullingMode.AlwaysAnimate;


			// Just completed last level
			if (GameController.Instance.completedLastLevel)
				justComplete = true;

			if (WorldWhiteBallController3D.instance != null)
			{
				WorldWhiteBallController3D.instance.SetStartMarker();
			}

			if (playOutro == true)
			{
				// A kick-out or an incomplete level gets the bad outro even if a completion flag
				// was set.
				if (GameController.Instance.kickedOutOfLastLevel || !complete)
				{
					anim.Play("LevelMarkerLevelOutroBad");
				}
				else
				{
					anim.Play("LevelMarkerLevelOutroGood");

					// Gained some new trophy
					if (GameController.Instance.newAllPottedTrophy != LevelSaveData.TrophyState.None || 
						GameController.Instance.newNoFoul 	 	  != LevelSaveData.TrophyState.None || 
						GameController.Instance.newShotsTakenTrophy != LevelSaveData.TrophyState.None || 
						GameController.Instance.newTimeTrophy 		  != LevelSaveData.TrophyState.None)
					{
						GameObject newTrophyPrefab = Resources.Load<GameObject>("_Prefabs/Map/MapTrophyJustWonDisplay");

						Instantiate(newTrophyPrefab, transform.position + Vector3.up * 0.1f, Quaternion.identity);
					}
				}
			}
			else
			{
				// With the outro disabled, this returns the marker straight to the Complete state
				// unless the player was kicked out of an incomplete level.
				if (!GameController.Instance.kickedOutOfLastLevel || complete)
				{
					SetCompleteBallsAnimation();
				}
			}




			// Holding tracking stops the camera following the ball during the outro.
			// NotifyWhiteBallLanded clears it again.
			if (WorldWhiteBallController3D.instance != null && WorldWhiteBallController3D.instance.mapCamera != null)
			{
				WorldWhiteBallController3D.instance.mapCamera.holdTracking = true;
			}
		}

		levelProperties = GameProperties.Instance.GetLevelData(areaIndex, levelIndex);

		levelSaveData = GameController.Instance.saveData.GetLevelData(areaIndex, levelIndex);

		// Completed markers show their finished balls at once. Just-completed ones wait for their
		// outro.
		if (complete && !justComplete)
			SetCompleteBallsAnimation();

		// The AudioSource exists only after Start, so every sound-playing method depends on Start
		// having run.
		audioSource = gameObject.AddComponent<AudioSource>();

		// When displayTrophies is true, mapTrophyDisplay must be assigned, because Setup, Show and
		// Hide are called on it without a null check.
		if (displayTrophies)
		{
			mapTrophyDisplay.levelMarker = this;
			mapTrophyDisplay.Setup();
		}

		loadUsingAsync = !(GameController.Instance.CurrentScene == GameController.SceneTypes.Tavern);

		// Hidden at first. OnTriggerEnter shows it only while this level is incomplete.
		if (activateWhenOnMarker != null)
			activateWhenOnMarker.SetActive(false);
	}

	// -------------------------------------------------------------------------------------------
	public bool justCompleted()
	{
		// Applies the same test as Start's outro branch, plus completedLastLevel. Unlike the
		// justComplete field, it is not affected by the ball entering the marker.
		return	GameController.Instance.completedLastLevel && 
				 GameController.Instance.LastPlayedLevel == levelIndex && 
				  GameController.Instance.LastPlayedArea == areaIndex && 
				 GameController.Instance.PreviousScene == GameController.SceneTypes.Level;
	}


	public bool justPlayed()
	{
		
		return  GameController.Instance.LastPlayedLevel == levelIndex && 
				 GameController.Instance.LastPlayedArea == areaIndex && 
				GameController.Instance.PreviousScene == GameController.SceneTypes.Level;
	}

	// -------------------------------------------------------------------------------------------
	public bool isComplete()
	{
		return GameController.IsLevelComplete(areaIndex, levelIndex);
	}

	// -------------------------------------------------------------------------------------------
	void FixedUpdate()
	{
		if (placeWhiteBall)
		{
			// The character is offset by the pin's animated local position scaled by 0.7 and the
			// multiplier. For example, a pin at (0,2,0) with multiplier 1 gives (0,1.4,0).
			WorldWhiteBallController3D.instance.setCharacterOffset(pinTransform.localPosition * 0.7f * characterTrackingMultiplier);
		}
	}

	// -------------------------------------------------------------------------------------------
	public void SetCompleteBallsAnimation()
	{
		anim.Play("Complete");
	}

	// -------------------------------------------------------------------------------------------
	public void SetJustCompletedBallsAnimation()
	{
		anim.Play("JustCompleted");
	}

	// -------------------------------------------------------------------------------------------
	public void HidePin()
	{
        // GetComponentsInChildren also returns a renderer on pinTransform itself, so the pin and
        // its ball are both hidden.
        SpriteRenderer[] children = pinTransform.GetComponentsInChildren<SpriteRenderer>();
        for (int i = 0; i < children.Length; i++)
		{
			children[i].enabled = false;
		}
	}

	// -------------------------------------------------------------------------------------------
	public void TriggerLevelTransition()
	{
		// Control is switched off so the player cannot leave the marker during the fire animation;
		// nothing in this class switches it back on before the level loads.
		WorldWhiteBallController3D.instance.disableControl = true;

		anim.Play(FireAnim);

		// The mixer group is reassigned before each one-shot so the sound goes through the SFX
		// mixer.
		audioSource.outputAudioMixerGroup = Rugs.SFXController.Instance.mixerGroup;
		audioSource.PlayOneShot(soundStart);

		// In the Tavern, nothing loads here; NotifyReadyForLevel does a synchronous load instead.
		if (loadUsingAsync == true)
		{
			GameController.LoadGameLevelAsync(areaIndex, levelIndex, false);
		}
	}


	// -------------------------------------------------------------------------------------------
	public void NotifyReadyForLevel()
	{
		// In the async path, this finalises the load started by TriggerLevelTransition, so that
		// call must come first.
		if (loadUsingAsync == true)
		{
			GameController.LoadGameLevelAsyncReadyForFinalising();
		}
		else
		{
			GameController.LoadGameLevel(areaIndex, levelIndex, 0f);
		}
	}


	// -------------------------------------------------------------------------------------------
	public void SetNewOrderInLayer(int underIndex)
	{
	}

	public GameObject activateWhenOnMarker;

	// -------------------------------------------------------------------------------------------
	public void OnTriggerEnter(Collider col)
	{
		// Only the world white ball's own object counts; other colliders are ignored.
		if (col.gameObject == WorldWhiteBallController3D.instance.gameObject)
		{
			placeWhiteBall = true;

			if (activateWhenOnMarker != null && !isComplete())
				activateWhenOnMarker.SetActive(true);

			anim.SetBool("Occupied", true);
			selectedMarker = this;
			justComplete = true;

			// While occupied, the character and pin draw at order 3 above the base at 2. On exit
			// with the default saved order of 2, pin and character go back to 2 and the base to 1.
			oldCharacterSortOrder = WorldWhiteBallController3D.instance.sr.sortingOrder;
			WorldWhiteBallController3D.instance.sr.sortingOrder = 3;
			pinSR.sortingOrder = 3;
			pinBallSR.sortingOrder = 3;
			mainBaseSR.sortingOrder = 2;


			audioSource.outputAudioMixerGroup = Rugs.SFXController.Instance.mixerGroup;
			audioSource.PlayOneShot(soundOpen);
			if (displayTrophies)
				mapTrophyDisplay.Show();
		}
	}

	// -------------------------------------------------------------------------------------------
	public void OnTriggerExit(Collider col)
	{
		if (col.gameObject == WorldWhiteBallController3D.instance.gameObject)
		{
			WorldWhiteBallController3D.instance.sr.sortingOrder = oldCharacterSortOrder;
			pinSR.sortingOrder = oldCharacterSortOrder;
			pinBallSR.sortingOrder = oldCharacterSortOrder;
			mainBaseSR.sortingOrder = oldCharacterSortOrder - 1;

			if (activateWhenOnMarker != null)
				activateWhenOnMarker.SetActive(false);
			
			anim.SetBool("Occupied", false);
			// This clears the selection without checking which marker is selected.
			selectedMarker = null;

			audioSource.outputAudioMixerGroup = Rugs.SFXController.Instance.mixerGroup;
			audioSource.PlayOneShot(soundClose);
			if (displayTrophies)
				mapTrophyDisplay.Hide();
		}
	}

	// -------------------------------------------------------------------------------------------
	public void NotifyTriggerFlare()
	{
	}
	// -------------------------------------------------------------------------------------------
	public void NotifyTrackCameraAgain()
	{
		WorldWhiteBallController3D.instance.disableControl = false;
	}
	// -------------------------------------------------------------------------------------------
	public void NotifyMarkerFullyDown()
	{
		// Ends the per-step offset from FixedUpdate, then zeroes the offset so the character does
		// not stay shifted.
		placeWhiteBall = false;
		WorldWhiteBallController3D.instance.disableControl = false;
		WorldWhiteBallController3D.instance.setCharacterOffset(Vector3.zero);
	}

	// -------------------------------------------------------------------------------------------
	public static void ShowAllTrophies()
	{
		for (int i = 0; i < LevelMarkers.Count; ++i)
		{
			LevelMarker marker = LevelMarkers[i];

			// Only markers whose base sprite some camera is currently rendering get their trophies
			// shown.
			if (marker.mainBaseSR.isVisible && marker.displayTrophies && marker.mapTrophyDisplay != null && marker.isActiveAndEnabled)
				marker.mapTrophyDisplay.Show();
		}
	}

	// -------------------------------------------------------------------------------------------
	public static void HideAllTrophies()
	{
		for (int i = 0; i < LevelMarkers.Count; ++i)
		{
			LevelMarker marker = LevelMarkers[i];

			if (marker.displayTrophies && marker != selectedMarker && marker.mapTrophyDisplay != null && marker.isActiveAndEnabled)
				marker.mapTrophyDisplay.Hide();
		}
	}

	// -------------------------------------------------------------------------------------------
	void OnDestroy()
	{
		LevelMarkers.Remove(this);

		// The selection is cleared only when it points at this marker, so destroying other markers
		// leaves it alone.
		if (selectedMarker != null && selectedMarker == this)
		{
			selectedMarker = null;
		}
	}


	// -------------------------------------------------------------------------------------------
	public void NotifyWhiteBallLanded()
	{
		// Releases the hold set in Start and gives control back, then shows the character again at
		// the ball anchor before choosing a camera focal point.
		WorldWhiteBallController3D.instance.mapCamera.holdTracking = false;

		WorldWhiteBallController3D.instance.disableControl = false;
		WorldWhiteBallController3D.instance.characterObject.GetComponent<SpriteRenderer>().enabled = true;
		WorldWhiteBallController3D.instance.setPosition(ballTransform.position);

		applyFocalPointsToCamera();
	}

	public LevelMarker[] focalPointLevelMarkers;
	public GameObject focalPointGameObject;

	/// <summary>
	/// The first non-null, incomplete marker in the array becomes the focal point. For example,
	/// with [complete A, incomplete B, incomplete C], B is chosen. If none qualifies,
	/// focalPointGameObject is used, and if that is null too, the camera's focus is left as it was.
	/// </summary>
	public void applyFocalPointsToCamera()
	{		
		if (focalPointLevelMarkers != null)
		{
			for (int i = 0; i < focalPointLevelMarkers.Length; i++)
			{
				if (focalPointLevelMarkers[i] != null && !focalPointLevelMarkers[i].isComplete())
				{
					MapCameraController1.Instance.SetFocalPointTarget(focalPointLevelMarkers[i].gameObject);
					return;
				}
			}
		}

		if (focalPointGameObject != null)
		{
			MapCameraController1.Instance.SetFocalPointTarget(focalPointGameObject);
		}
	}

	// -------------------------------------------------------------------------------------------
	public void NotifyHideLevelWhiteBall()
	{
		if (Camera.main != null)
			iTween.MoveTo(Camera.main.gameObject, transform.position - Vector3.forward * 4f + Vector3.up * 44f, 6f);

		WorldWhiteBallController3D.instance.disableControl = true;
		// Control stays off and the character stays hidden until NotifyWhiteBallLanded or
		// NotifyMarkerFullyDown re-enables control.
		WorldWhiteBallController3D.instance.characterObject.GetComponent<SpriteRenderer>().enabled = false;
	}
}

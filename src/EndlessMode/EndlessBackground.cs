/*
 * Keeps a single endless-mode background alive across scene loads and destroys any duplicate.
 * After each load it is shown only for Normal or Bonus levels. It sets a progress animation from
 * the levels played, cycling every LevelCount levels, and places itself DistanceFromCamera ahead
 * of the main camera while tracking it. It is destroyed when the endless session closes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EndlessMode
{
	public class EndlessBackground : MonoBehaviour
	{		
		private void Awake()
		{
			if (instance == null)
			{
				instance = this;
				DontDestroyOnLoad(this.gameObject);
			}
			else
			{
				Destroy(this.gameObject);
				// Returning here keeps the duplicate from subscribing to the close and scene-load
				// events.
				return;
			}
			
			animator = GetComponent<Animator>();
			tracker = GetComponent<TrackTransform>();
			initialPosition = transform.position;
			
			EndlessMode.EndlessInstance.OnClose += OnEndlessClose;
			SceneManager.sceneLoaded += OnLevelLoaded;
		}

		private void Start()
		{
			//make sure state is the same at start as when frozen
			animator.speed = GameController.Instance.saveData.freezePanicModeBG ? 0f : 1f;
		}

		void OnEndlessClose()
		{
			GameObject.Destroy( this.gameObject );
		}

		private void OnDestroy()
		{
			// The session may already be gone, so it is only unsubscribed if it still exists.
			if (EndlessMode.EndlessInstance != null)
			{
				EndlessMode.EndlessInstance.OnClose -= OnEndlessClose;
			}
			SceneManager.sceneLoaded -= OnLevelLoaded;
		}

		void OnLevelLoaded( Scene scene, LoadSceneMode mode )
		{
			if ( EndlessMode.EndlessInstance.LevelType == LevelType.Normal || EndlessMode.EndlessInstance.LevelType == LevelType.Bonus )
			{
				gameObject.SetActive(true);
				// With LevelCount 20, LevelsPlayed 10 gives 9/20 = 0.45, and LevelsPlayed 21 wraps
				// to 0.
				float time = Mathf.Clamp01((float)((EndlessMode.EndlessInstance.LevelsPlayed - 1) % LevelCount) /
				                           (float) LevelCount);
				// Plays on animator layer 1 at that normalized time, so the background jumps
				// straight to the progress point.
				animator.Play("LevelProgress", 1, time);
				
				tracker.trackThis = Camera.main.transform;
				transform.position = Camera.main.transform.position + Vector3.forward * DistanceFromCamera;
			}
			else
			{
				gameObject.SetActive(false);
			}
		}
		
		internal static EndlessBackground instance;
		
		internal Animator animator;

		private Vector3 initialPosition;

		public int LevelCount = 20;

		public float DistanceFromCamera = 100;
		
		private TrackTransform tracker;
	}
}

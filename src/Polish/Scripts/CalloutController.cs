/*
 * Spawns a tinted callout prefab that plays one randomly chosen animation and destroys itself when
 * AnimFinished is called. Its focal point is added to the camera manager in Start and removed in
 * OnDestroy.
 */
using UnityEngine;

public class CalloutController : MonoBehaviour {
	static GameObject Resource;

	/// <summary>
	/// Loads the prefab on first use and caches it in the static field for later calls.
	/// </summary>
	public static GameObject resource{ get { 
			if (Resource == null)
				Resource = Resources.Load<GameObject> ("_Prefabs/Callout");
			return Resource;
		} }

	public enum CallOutType
	{
		argh,
		nooo,
		oof,
		yarg,
		yow,
		count
	}

	public CallOutType callOutType;
	Animator animator;
	public GameObject cameraFocalPoint;

	string[] CallOutTypeNames = {"argh", "nooo", "oof", "yarg", "yow"};


	public static GameObject CreateNewCallOut(Vector3 position, Color color, CallOutType callOutType = CallOutType.count)
	{
		// For an active prefab, Awake runs during Instantiate, so the animator is already set when
		// GetRandomCallOut plays.
		var callOutGameObject = Instantiate<GameObject> (resource);
		var callOut = callOutGameObject.GetComponent<CalloutController> ();
		callOut.GetRandomCallOut ();

		position.z -= 7f;//move it back a bit so he looks like he's in front
		callOutGameObject.transform.localScale = new Vector3 (0.65f, 0.65f, 0.65f);
		callOutGameObject.transform.position = position;
		var sprites = callOutGameObject.GetComponentsInChildren<SpriteRenderer> ();
		foreach (var sprite in sprites) {
			sprite.color = color;
		}

		return callOutGameObject;
	}

	public void GetRandomCallOut()
	{
		// The range tops out at 4.99, so the cast gives indices 0 to 4, one per name; for example,
		// 4.7 becomes 4, which plays callout_yow.
		var animation = "callout_" + CallOutTypeNames [(int)Random.Range (0, (float)CallOutType.count - 0.01f)];
		animator.Play (animation);
	}

	public void AnimFinished()
	{
		Destroy (gameObject);
	}

	void OnDestroy()
	{
		CameraManager.instance.RemoveFocusItem(cameraFocalPoint, true);
	}

	void Awake () {
		animator = GetComponent<Animator> ();
	}

	void Start () {
		CameraManager.instance.AddFocusItem(cameraFocalPoint, 1);
	}

	void Update () {
	
	}
}

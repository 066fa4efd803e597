/*
 * Spawns a pocket flare prefab at a table pocket, plays a looping sound, registers itself as a
 * camera focus item and colours its blob particles from the colours it was created with. While it
 * is in blow mode, a timer periodically launches a PocketFlareFlyToBlackBall effect from each
 * active ball in whiteBallList toward the flare, and white balls are dropped from that list when
 * the level reports them destroyed. setSuck switches it once into suck mode. CreatePocketFlare
 * sets colors right after Instantiate, before Start runs and reads them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PocketFlareController : MonoBehaviour {

	GameObject particalObjectResource;

	public int particalMax = 10;
	public TablePoly.TableHole currentPocket;

	public List<BallPerson> whiteBallList = new List<BallPerson>();

	public AudioSource audioSource;
	
	private float timeBetweenMagicSuckedFromWhiteBall = 3;
	private float timeUntilMagicSuckedFromWhiteBall;

	private bool blow = true;

	private Color customColor;
	public bool mute = false;

	/// <summary>
	/// Setting a colour also raises useCustomColor.
	/// </summary>
	public Color CustomColor {
		get {
			return customColor;
		}
		set {
			customColor = value;
			useCustomColor = true;
		}
	}

	internal Color[] colors;
	GradientColorKey[] fullColourKeyList;
	GradientAlphaKey[] fullAlphaKeyList;
	bool useCustomColor = false;
	ParticleSystem blobParticles;

	void Start(){
		timeUntilMagicSuckedFromWhiteBall = timeBetweenMagicSuckedFromWhiteBall;
		audioSource = GetComponent<AudioSource>();
		if(!mute) Rugs.SFXController.Play("POCKET_ACTIVATED_LOOP", audioSource);
		blow = true;
		
		// Paired with the RemoveFocusItem call in OnDestroy.
		CameraManager.instance.AddFocusItem(gameObject, 0);

		LevelController.instance.OnBallEvent += Instance_OnBallEvent;

		Transform blobTransform = transform.Find("Blob Particles");
		if(blobTransform != null){
			blobParticles = blobTransform.GetComponent<ParticleSystem>();
		}
		ResetColours();
	}

	void ResetColours(){
		// With no colours the prefab's own start colour stays.
		if(colors == null) return;
		// First set up the rainbow gradient
		fullColourKeyList = new GradientColorKey[colors.Length];
		fullAlphaKeyList = new GradientAlphaKey[colors.Length];
		// For example, with 4 colours each key is 0.25 apart, at times 0.25, 0.5, 0.75 and 1.0;
		// Fixed mode holds each colour up to its key, and RandomColor picks a point at random, so
		// every colour is equally likely.
		float gradFraction = colors.Length > 0 ? 1.0f / (float)colors.Length : 0.0f; // Since it's a fixed length array we can precalc this

		for (int i = 0; i < colors.Length; i++)
		{
			// Colour at this frame is just directly equal to the related colour
			fullColourKeyList[i] = new GradientColorKey(colors[i], gradFraction * (i + 1));

			// And the alpha at this frame is completely opaque
			fullAlphaKeyList[i] = new GradientAlphaKey(1.0f, gradFraction * (i + 1));
		}
		
		var fullGrad = new Gradient();
		fullGrad.mode = GradientMode.Fixed;
		fullGrad.SetKeys(fullColourKeyList, fullAlphaKeyList);
 
		var ctMM = new ParticleSystem.MinMaxGradient (fullGrad);
		ctMM.mode = ParticleSystemGradientMode.RandomColor;
		
		var main = blobParticles.main;
		main.startColor = ctMM;
	}

	void Instance_OnBallEvent(BallEventType eventType, BallPerson ball) {
		if(eventType == BallEventType.Destroy){
			// Only destroyed white balls are removed; other event types and ball types are
			// ignored.
			if(ball.ballPersonType == BallPerson.BallPersonType.White && whiteBallList.Count > 0){
				if(whiteBallList.Contains(ball)){
					whiteBallList.Remove(ball);
				}
			}
		}
	}

	void OnDestroy() {
		CameraManager.instance.RemoveFocusItem(gameObject, true);
	}

	public void setSuck(){

		// Runs only on the first call; blow stays false afterwards, so later calls do nothing.
		if(blow == true)
		{
			// Fades the volume to 0 and the pitch to 0.7 over 2 seconds.
			iTween.AudioTo(gameObject,0.0f,0.7f ,2);
			Rugs.SFXController.Play("POCKET_ACTIVATED_OUTRO", audioSource);
			
			blow = false;
			
			Vector3 temp = transform.position;
			temp.y  -= 25;
			
			ParticleSystem ps = GetComponentInChildren<ParticleSystem>();
			ps.Stop();
			var main = blobParticles.main;
			// A negative start speed makes new blob particles move inward instead of outward.
			main.startSpeed = -2;
			
		}
	}

	void Update () {

		Vector3 tmpVector = Vector3.zero;
		Vector2 tmpVector2 = Vector2.zero;

		if (blow == true)
		{
			timeUntilMagicSuckedFromWhiteBall -= Time.deltaTime;
			if( timeUntilMagicSuckedFromWhiteBall <= 0.0f)
			{
				 // Resetting before the loop keeps the interval fixed, e.g. a flight every 3
				 // seconds.
				 timeUntilMagicSuckedFromWhiteBall = timeBetweenMagicSuckedFromWhiteBall;
				 for (int i = 0; i < whiteBallList.Count; i++)
				 {	
					// An exception for one ball is swallowed, so the rest of the list still gets
					// its flight.
					try {
						if( whiteBallList[i].isActiveAndEnabled){
							PocketFlareFlyToBlackBall.Create( whiteBallList[i].rb.gameObject, this.gameObject, whiteBallList[i].whiteBallController.particleColours, 1.5f, -4f );
						}
					} catch {
					}
				}
			}
		}
	}

	// use this to intantiate the objects later
	private static GameObject resource = null;
	
	/// <summary>
	/// Loads the prefab once and caches it statically until ResetResources clears it.
	/// </summary>
	public static void ReadyReasources() {
		if(resource == null)
			resource = Resources.Load("_Prefabs/PocketFlare") as GameObject;
	}

	public static void ResetResources(){
		resource = null;
	}

	public static PocketFlareController CreatePocketFlare(TablePoly.TableHole pocket, Color[] _colors, bool mute = false){
		try {
			Vector3 position = pocket.GetGlobalPosition();
			// Every pocket flare is placed at the same fixed height, whatever the pocket's height.
			position.y = -11.3f;
			PocketFlareController x = CreatePocketFlare(position, _colors);
			x.mute = mute;
			x.currentPocket = pocket;
			return x;
		} catch{
			Debug.Log("A bad thing happened");
			return null;
		}
	}

	public static PocketFlareController CreatePocketFlare(Vector3 position, Color[] _colors) {
		
		ReadyReasources();

		GameObject instance = Instantiate(resource) as GameObject ;
		PocketFlareController t = instance.GetComponent<PocketFlareController>();
		
		t.colors = _colors;
		
		instance.transform.position = position;
		
		return t;
	}

	IEnumerator ResetTrails(TrailRenderer trail) {
		// Holds the trail time at -1 until the end of the frame, then sets it to 0.7 seconds.
		trail.time = -1;
		yield return new WaitForEndOfFrame();
		trail.time = .7f;
	}

}

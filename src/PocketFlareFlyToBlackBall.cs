/*
 * A flare effect that spawns below a point, rises, and homes in on a target, which is the nearest
 * black ball unless one is given. It can light that ball up on arrival, then rides on the ball and
 * is destroyed. The Create overloads instantiate the prefab and set the start speed, colour and
 * target before Start runs. Start builds the initial velocity, the digit sprites and the particle
 * colours, and FixedUpdate steers toward the target on each physics step. InstanceCount tracks how
 * many flares are alive.
 */
using UnityEngine;

public class PocketFlareFlyToBlackBall : MonoBehaviour
{
	private GameObject blackBall;

	private BallPerson blackBallPerson;

	public Sprite[] numberSprites;

	public Vector3 vel = default(Vector3);

	public Vector3 force;

	private Vector3 offset;

	private bool arrived;

	private bool nearby;

	/// <summary>
	/// While the flare is flying, this is a steering ramp that grows from 0.1 to 2; once the flare
	/// arrives, it becomes a countdown.
	/// </summary>
	private float timeBeforeDeath;

	private float startVelY;

	private bool triggerBallFlareOnArrival;

	public bool useDefaultColor = true;

	public Color color;

	public static Color defaultColor = new Color(0.96862745f, 0.72156864f, 0.0627451f, 0.52f);

	internal Color[] colors;

	private ParticleSystem[] particleSystems;

	public SpriteRenderer number1;

	public SpriteRenderer number2;

	private Color[] fullColoursList;

	private GradientColorKey[] fullColourKeyList;

	private GradientAlphaKey[] fullAlphaKeyList;

	/// <summary>
	/// Incremented in Start and decremented in OnDestroy, so it counts flares that have started and
	/// are not yet destroyed.
	/// </summary>
	internal static int InstanceCount = 0;

	/// <summary>
	/// A negative value hides both digit renderers, 0 to 9 shows one digit, and larger values show
	/// two digits.
	/// </summary>
	internal int showThisNumber = -1;

	public static PocketFlareFlyToBlackBall Create(GameObject pocket, bool triggerBallFlareOnArrival = false, Color? _color = default(Color?))
	{
		if (pocket == null)
		{
			return null;
		}
		return Create(pocket.transform.position, triggerBallFlareOnArrival, _color);
	}

	public static PocketFlareFlyToBlackBall Create(Vector3 position, bool triggerBallFlareOnArrival = false, Color? _color = default(Color?))
	{
		// The prefab is loaded from Resources on every call and must carry this component.
		PocketFlareFlyToBlackBall flare = (Object.Instantiate(Resources.Load<GameObject>("_Prefabs/PocketFlareParticalToBlack")) as GameObject).GetComponent<PocketFlareFlyToBlackBall>();
		flare.startVelY = 7f;
		// Starts 25 units below the given position so the flare rises into view.
		flare.gameObject.transform.position = position - Vector3.up * 25f;
		flare.triggerBallFlareOnArrival = triggerBallFlareOnArrival;
		if (!_color.HasValue)
		{
			flare.color = defaultColor;
		}
		else
		{
			flare.color = _color.GetValueOrDefault();
			flare.useDefaultColor = false;
		}
		return flare;
	}

	public static PocketFlareFlyToBlackBall Create(Vector3 position, Color[] _colors, bool triggerBallFlareOnArrival = false)
	{
		PocketFlareFlyToBlackBall pocketFlareFlyToBlackBall = Create(position, triggerBallFlareOnArrival);
		pocketFlareFlyToBlackBall.colors = _colors;
		return pocketFlareFlyToBlackBall;
	}

	public static PocketFlareFlyToBlackBall Create(GameObject pocket, GameObject target, Color[] _colors, float upForce = 5f, float offsetY = 0f)
	{
		// Reuses the plain overload for setup, then overrides its position, target and speed;
		// because a target is set, FixedUpdate skips the closest-ball search.
		PocketFlareFlyToBlackBall pocketFlareFlyToBlackBall = Create(pocket.transform.position);
		pocketFlareFlyToBlackBall.transform.position = pocket.transform.position - Vector3.up * offsetY;
		pocketFlareFlyToBlackBall.blackBall = target;
		pocketFlareFlyToBlackBall.startVelY = upForce;
		pocketFlareFlyToBlackBall.triggerBallFlareOnArrival = false;
		pocketFlareFlyToBlackBall.color = defaultColor;
		pocketFlareFlyToBlackBall.colors = _colors;
		return pocketFlareFlyToBlackBall;
	}

	private void Start()
	{
		vel = Vector3.zero;
		vel.y = startVelY;
		if (LevelController.instance != null)
		{
			// Lets the level controller add the same extra push to every flare's first velocity.
			vel += LevelController.instance.flareParticleStartForceAddition;
		}
		offset = Vector3.zero;
		offset.y = 5f;
		nearby = (arrived = false);
		timeBeforeDeath = 0.1f;
		particleSystems = GetComponentsInChildren<ParticleSystem>();
		InstanceCount++;
		if (showThisNumber < 0)
		{
			number1.enabled = false;
			number2.enabled = false;
		}
		else if (showThisNumber < 10)
		{
			number2.enabled = false;
			number1.sprite = numberSprites[showThisNumber];
		}
		else
		{
			number2.sprite = numberSprites[showThisNumber % 10];
			// Integer division gives the tens digit; e.g. 47 shows 4 then 7, and the outer % 10
			// turns 123 into 2 then 3. numberSprites needs ten entries.
			number1.sprite = numberSprites[Mathf.FloorToInt(showThisNumber / 10) % 10];
		}
		ResetColours();
	}

	private void ResetColours()
	{
		// With no colour list, the prefab's own digit and particle colours are kept.
		if (colors != null)
		{
			number2.color = (number1.color = colors[0]);
			if (particleSystems != null && particleSystems.Length != 0)
			{
				fullColourKeyList = new GradientColorKey[colors.Length];
				fullAlphaKeyList = new GradientAlphaKey[colors.Length];
				fullColoursList = new Color[colors.Length];
				// Keys are evenly spaced and end at 1; e.g. three colours get key times 1/3, 2/3
				// and 1. With a fixed gradient and random start colour, each particle starts as
				// one of the listed colours.
				float time = ((colors.Length <= 0) ? 0f : (1f / (float)colors.Length));
				for (int i = 0; i < colors.Length; i++)
				{
					fullColourKeyList[i] = new GradientColorKey(colors[i], time * (float)(i + 1));
					fullAlphaKeyList[i] = new GradientAlphaKey(1f, time * (float)(i + 1));
					fullColoursList[i] = colors[i];
				}
				Gradient gradient = new Gradient();
				gradient.mode = GradientMode.Fixed;
				gradient.SetKeys(fullColourKeyList, fullAlphaKeyList);
				ParticleSystem.MinMaxGradient startColor = new ParticleSystem.MinMaxGradient(gradient);
				startColor.mode = ParticleSystemGradientMode.RandomColor;
				for (int j = 0; j < particleSystems.Length; j++)
				{
					ParticleSystem.MainModule main = particleSystems[j].main;
					main.startColor = startColor;
				}
			}
		}
	}

	private void OnDestroy()
	{
		InstanceCount--;
	}

	private void FixedUpdate()
	{
		if (!arrived)
		{
			if (blackBall == null)
			{
				// With no explicit target, the flare locks onto the closest black ball within
				// 20000 units; this search is the only place blackBallPerson is set.
				blackBallPerson = BallPerson.GetClosestBall(base.transform.position, 20000f, BallPerson.BallPersonType.Count, BallPerson.BallPersonType.Black, null, null);
				if (blackBallPerson != null)
				{
					blackBall = blackBallPerson.rb.gameObject;
				}
			}
			// A missing or deactivated target ends the flare at once.
			if (blackBall == null || !blackBall.activeInHierarchy)
			{
				Object.Destroy(base.gameObject);
				return;
			}
			// Aims 5 units above the target's centre.
			force = blackBall.transform.position - base.transform.position + offset;
			// The first step within about 1.58 units (a squared distance of 2.5) marks the flare
			// as nearby and, if requested, lights the ball with the colour list, the default
			// colour, or the chosen colour, in that order of preference.
			if (!nearby && force.sqrMagnitude < 2.5f)
			{
				nearby = true;
				if (triggerBallFlareOnArrival)
				{
					if (colors != null)
					{
						blackBallPerson.SetBallMagic(colors, true);
					}
					else if (useDefaultColor)
					{
						blackBallPerson.SetBallMagic(true);
					}
					else
					{
						blackBallPerson.SetBallMagic(color, true);
					}
				}
			}
			else if (force.sqrMagnitude < 1f)
			{
				for (int i = 0; i < particleSystems.Length; i++)
				{
					particleSystems[i].Stop();
				}
				arrived = true;
				iTween.ScaleTo(gameObject, Vector3.zero, 2f);
			}
			force.Normalize();
			// During the ramp, the pull grows with timeBeforeDeath while velocity is damped by 15%
			// each step, so the upward start speed fades first. After the ramp, the pull is fixed
			// at 20 with 25% damping.
			if (timeBeforeDeath < 2f)
			{
				vel *= 0.85f;
				vel += force * Time.deltaTime * timeBeforeDeath * 5f;
				timeBeforeDeath += Time.deltaTime * 2f;
			}
			else
			{
				vel *= 0.75f;
				vel += force * Time.deltaTime * 20f;
			}
			// Velocity is added as a raw displacement each step and is not scaled by time.
			base.transform.position += vel;
			return;
		}
		if (blackBall == null || !blackBall.activeInHierarchy)
		{
			Object.Destroy(base.gameObject);
		}
		else
		{
			// Once arrived, the flare stays on the target while timeBeforeDeath counts down from
			// wherever the ramp left it.
			base.transform.position = blackBall.transform.position + offset;
			timeBeforeDeath -= Time.deltaTime;
			if (timeBeforeDeath <= 0f)
			{
				Object.Destroy(base.gameObject);
			}
		}
	}
}

/*
 * A trail flare that leaves a pocket and flies to a fixed screen position. It re-projects that
 * point into the world every frame, so it follows the moving camera. Create adds this component to
 * the flare prefab and sets the start position, target and colour. Start sets the velocity and
 * trail widths. LateUpdate first waits, then steers to the target while shortening the trail, and
 * after arrival follows the point for about two seconds before destroying itself.
 */
using UnityEngine;

public class PocketFlareFlyToUIBlackBall : MonoBehaviour
{
	public Vector3 targetScreenPosition;

	private Vector3 targetWorldPosition;

	private BallPerson blackBallPerson;

	public Vector3 vel = default(Vector3);

	public Vector3 force;

	private Vector3 offset;

	private Vector3 lastCameraPosition;

	private bool arrived;

	private bool nearby;

	private float timeBeforeDeath;

	private float startVelY;

	private bool triggerBallFlareOnArrival;

	public bool useDefaultColor = true;

	public Color color;

	public static Color defaultColor = new Color(1f, 1f, 1f, 0.52f);

	private TrailRenderer tR;

	/// <summary>
	/// Does nothing for a null pocket; a custom colour has its alpha forced to 0.4.
	/// </summary>
	public static void Create(GameObject pocket, Vector3 uiPos, Color? _color = default(Color?))
	{
		if (!(pocket == null))
		{
			// Uses AddComponent rather than GetComponent, so this script is added alongside
			// whatever the prefab already carries.
			PocketFlareFlyToUIBlackBall pocketFlareFlyToUIBlackBall = (Object.Instantiate(Resources.Load<GameObject>("_Prefabs/PocketFlareParticalToBlack")) as GameObject).AddComponent<PocketFlareFlyToUIBlackBall>();
			pocketFlareFlyToUIBlackBall.startVelY = 4f;
			pocketFlareFlyToUIBlackBall.gameObject.transform.position = pocket.transform.position - Vector3.up * 5f;
			pocketFlareFlyToUIBlackBall.targetScreenPosition = uiPos;
			if (!_color.HasValue)
			{
				pocketFlareFlyToUIBlackBall.color = defaultColor;
                return;
			}
            pocketFlareFlyToUIBlackBall.color = _color.GetValueOrDefault();
            pocketFlareFlyToUIBlackBall.color.a = 0.4f;
            pocketFlareFlyToUIBlackBall.useDefaultColor = false;
		}
	}

	public static void Create(GameObject pocket, Vector3 uiPos, float upForce = 5f, float offsetY = 0f)
	{
		PocketFlareFlyToUIBlackBall pocketFlareFlyToUIBlackBall = (Object.Instantiate(Resources.Load<GameObject>("_Prefabs/PocketFlareParticalToBlack")) as GameObject).AddComponent<PocketFlareFlyToUIBlackBall>();
		pocketFlareFlyToUIBlackBall.gameObject.transform.position = pocket.transform.position - Vector3.up * offsetY;
		pocketFlareFlyToUIBlackBall.targetScreenPosition = uiPos;
		pocketFlareFlyToUIBlackBall.startVelY = upForce;
		pocketFlareFlyToUIBlackBall.triggerBallFlareOnArrival = false;
		pocketFlareFlyToUIBlackBall.color = defaultColor;
	}

	private void Start()
	{
		vel = Vector3.zero;
		vel.y = startVelY;
		offset = Vector3.zero;
		nearby = (arrived = false);
		// Starting at 1 makes LateUpdate hold the flare for about half a second, since the value
		// climbs to 2 at twice real time before steering begins.
		timeBeforeDeath = 1f;
		// Screen points are projected 76 units in front of the camera.
		targetScreenPosition.z = 76f;
		tR = GetComponent<TrailRenderer>();
		if (tR != null)
		{
			tR.startWidth = 0.12f;
			tR.endWidth = 0.28f;
			tR.material.SetColor("_TintColor", color);
		}
		lastCameraPosition = Camera.main.transform.position;
	}

	private void LateUpdate()
	{
		targetWorldPosition = Camera.main.ScreenToWorldPoint(targetScreenPosition);
		if (!arrived)
		{
			if (timeBeforeDeath < 2f)
			{
				timeBeforeDeath += Time.deltaTime * 2f;
				return;
			}
			force = targetWorldPosition - base.transform.position + offset;
			// Trail length shrinks with distance; e.g. 50 units away gives a 0.5 second trail.
			tR.time = force.magnitude / 100f;
			if (!nearby && force.sqrMagnitude < 2.5f)
			{
				nearby = true;
				if (triggerBallFlareOnArrival)
				{
					if (useDefaultColor)
					{
						blackBallPerson.SetBallMagic(false);
					}
					else
					{
						blackBallPerson.SetBallMagic(color, false);
					}
				}
			}
			else if (force.sqrMagnitude < 1f)
			{
				arrived = true;
			}
			force.Normalize();
			// Halving the velocity every frame plus a pull of 80 keeps the path tight; velocity is
			// a per-frame displacement.
			vel *= 0.5f;
			vel += force * Time.deltaTime * 80f;
			base.transform.position += vel;
		}
		else
		{
			// timeBeforeDeath is at least 2 after the wait, so the flare follows the point for
			// about two seconds.
			base.transform.position = targetWorldPosition + offset;
			// Cutting the trail time by 20% each frame fades the trail out.
			tR.time *= 0.8f;
			timeBeforeDeath -= Time.deltaTime;
			if (timeBeforeDeath <= 0f)
			{
				Object.Destroy(base.gameObject);
			}
		}
	}
}

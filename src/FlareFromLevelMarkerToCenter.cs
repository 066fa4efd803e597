/*
 * Spawns a flare that flies from a start point to a target GameObject under steered, damped
 * velocity, then follows the target briefly and destroys itself. While flying, FixedUpdate aims at
 * the target, adds lift in proportion to horizontal distance plus a launch boost that decays,
 * tells MapTowerPin once when near, and marks arrival when very close. After arrival it tracks the
 * target until timeBeforeDeath runs out. A missing or inactive target destroys it at any stage.
 */
using System;
using UnityEngine;

public class FlareFromLevelMarkerToCenter : MonoBehaviour
{
    private GameObject target;

    public Vector3 force;

    public Vector3 forceWithNoY;

    public Vector3 vel = default(Vector3);

    private Vector3 offset;

    internal bool arrived;

    private bool nearby;

    private float timeBeforeDeath;

    private float startVelY;

    private bool triggerBallFlareOnArrival;

    public bool useDefaultColor = true;

    public Color color;

    /// <summary>
    /// The most recently created flare; cleared when any flare is destroyed.
    /// </summary>
    internal static FlareFromLevelMarkerToCenter currentFlare;

    public static Color defaultColor = new Color(0.96862745f, 0.72156864f, 0.0627451f, 0.82f);

    private TrailRenderer tR;

    private ParticleSystem[] myParticles;

    public static void Create(Vector3 startPosition, GameObject target, float upForce = 2f, float offsetY = 0f)
    {
        GameObject flareObject = UnityEngine.Object.Instantiate<GameObject>(Resources.Load<GameObject>("_Prefabs/Map/PocketFlareParticalToTower"));
        FlareFromLevelMarkerToCenter.currentFlare = flareObject.AddComponent<FlareFromLevelMarkerToCenter>();
        // offsetY lowers the start point.
        flareObject.transform.position = startPosition - Vector3.up * offsetY;
        FlareFromLevelMarkerToCenter.currentFlare.target = target;
        FlareFromLevelMarkerToCenter.currentFlare.startVelY = upForce;
        FlareFromLevelMarkerToCenter.currentFlare.triggerBallFlareOnArrival = true;
        FlareFromLevelMarkerToCenter.currentFlare.color = FlareFromLevelMarkerToCenter.defaultColor;
    }

    private void Start()
    {
        this.vel = Vector3.zero;
        this.vel.y = this.startVelY;
        this.offset = Vector3.zero;
        this.nearby = (this.arrived = false);
        // Starts small because it also sets the steering gain while the flare is in flight.
        this.timeBeforeDeath = 0.1f;
        this.tR = base.GetComponent<TrailRenderer>();
        if (this.tR != null)
        {
            this.tR.startWidth = 0.12f;
            this.tR.endWidth = 0.28f;
            this.tR.material.SetColor("_TintColor", this.color);
        }
        this.myParticles = base.GetComponentsInChildren<ParticleSystem>();
    }

    private void OnDestroy()
    {
        FlareFromLevelMarkerToCenter.currentFlare = null;
    }

    private void FixedUpdate()
    {
        if (!this.arrived)
        {
            if (this.target == null || !this.target.activeInHierarchy)
            {
                UnityEngine.Object.Destroy(base.gameObject);
                return;
            }
            this.force = this.target.transform.position - base.transform.position + this.offset;
            this.forceWithNoY = this.force;
            this.forceWithNoY.y = 0f;
            // Lift is 0.7 × horizontal distance, so a level target 10 units away gives force.y 7.
            this.force.y += this.forceWithNoY.magnitude * 0.7f;
            // The boost falls by 1 per second and is added only while above 2; arrival checks need
            // it below 0, so an upForce of 2 allows arrival after about 2 seconds.
            this.startVelY -= Time.deltaTime;
            if (this.startVelY > 2f)
            {
                this.force.y += this.startVelY;
            }
            // Near means within about 1.58 units (sqrMagnitude 2.5) and arrived within 0.1 units;
            // the else-if stops both from happening in the same step.
            if (!this.nearby && this.force.sqrMagnitude < 2.5f && this.startVelY < 0f)
            {
                this.nearby = true;
                if (this.triggerBallFlareOnArrival)
                {
                    MapTowerPin.instance.NotifyFlareArrived();
                }
            }
            else if (this.force.sqrMagnitude < 0.01f && this.startVelY < 0f)
            {
                this.arrived = true;
                if (this.myParticles != null)
                {
                    for (int i = 0; i < this.myParticles.Length; i++)
                    {
                        this.myParticles[i].Stop();
                    }
                }
            }
            this.force.Normalize();
            // The gain 5 × timeBeforeDeath ramps from 0.5 while the value rises by 2 × deltaTime,
            // reaching 2 in about 0.95 s; after that the gain is fixed at 25 and the trail is
            // shorter.
            if (this.timeBeforeDeath < 2f)
            {
                this.tR.time = 4f;
                this.vel *= 0.85f;
                this.vel += this.force * Time.deltaTime * this.timeBeforeDeath * 5f;
                this.timeBeforeDeath += Time.deltaTime * 2f;
            }
            else
            {
                this.tR.time = 1f;
                this.vel *= 0.85f;
                this.vel += this.force * Time.deltaTime * 25f;
            }
            // Moves by an eighth of the velocity each step.
            base.transform.position = base.transform.position + this.vel * 0.125f;
        }
        else
        {
            if (this.target == null || !this.target.activeInHierarchy)
            {
                UnityEngine.Object.Destroy(base.gameObject);
                return;
            }
            base.transform.position = this.target.transform.position + this.offset;
            // The value left over from the flight ramp becomes the remaining lifetime, so a flare
            // that finished its ramp follows the target for about 2 seconds.
            this.timeBeforeDeath -= Time.deltaTime;
            if (this.timeBeforeDeath <= 0f)
            {
                UnityEngine.Object.Destroy(base.gameObject);
            }
        }
    }
}

/*
 * Moves a spore as a flocking agent on a flat plane until a seed mushroom fixes it. Update stores
 * several steering vectors in fields: cohesion, average heading, separation, a push back from the
 * table edge, and a pull toward the nearest seed mushroom or a close white ball. FixedUpdate
 * blends these into a damped, capped velocity, adds the fading launch velocity, then turns and
 * moves the spore.
 */
using System.Collections.Generic;
using UnityEngine;

public class Spore2 : MonoBehaviour
{
    public static List<Spore2> AllSpores;

    Vector3 velocity;
    public SporeType Type = SporeType.Triangle;
    public Spore2Properties Props;
    float FlockMinDistanceSquared;

    Vector3 toCentre;
    Vector3 centre;
    Vector3 forward;
    Vector3 away;
    Vector3 pushAway;

    SpriteRenderer sprite;

    Vector3 poiVector;

    bool isFixed;

    public bool IsFixed
    {
        get
        {
            return isFixed;
        }
    }

    void Awake()
    {
        velocity = Vector3.zero;

        if (AllSpores == null)
        {
            AllSpores = new List<Spore2>();
        }

        AllSpores.Add(this);

        // Props must already be assigned on the prefab because Awake reads it; Update recomputes
        // this value, so edits to the asset take effect.
        FlockMinDistanceSquared = Props.FlockMinDistance * Props.FlockMinDistance;

        sprite = GetComponentInChildren<SpriteRenderer>();
    }

    private void OnDestroy()
    {
        AllSpores.Remove(this);
    }

    // Update is called once per frame
    void Update()
    {
        if (!IsFixed)
        {
            FlockMinDistanceSquared = Props.FlockMinDistance * Props.FlockMinDistance;

            centre = Vector3.zero;
            forward = Vector3.zero;
            away = Vector3.zero;

            float found = 0;

            for (int i = 0; i < AllSpores.Count; i++)
            {
                Spore2 other = AllSpores[i];
                if (other == this) continue;

                Vector3 otherToMe = other.transform.position - transform.position;


                // otherToMe is not normalised, so the dot threshold scales with distance. With the
                // default -0.5, a spore 10 units away counts when the cosine of its angle from
                // this spore's facing exceeds -0.05.
                if (otherToMe.sqrMagnitude < FlockMinDistanceSquared && Vector3.Dot(transform.forward, otherToMe) > Props.FlockMinDot)
                {
                    centre += other.transform.position;
                    forward += other.transform.forward;
                    away += transform.position - other.transform.position;
                    found++;
                }
            }

            // When no neighbour is found, toCentre and away keep their values from the last frame
            // that found some.
            if (found > 0)
            {
                centre = centre / found;

                toCentre = centre - transform.position;

                forward = forward / found;
                forward.Normalize();
                forward.y = 0;

                away = away / found;
                // Dividing by the squared length gives a vector whose length is one over the
                // average offset, so closer neighbours push harder: an average offset of 2 gives
                // 0.5.
                away = away / away.sqrMagnitude;
                away.y = 0;
            }

            pushAway = Vector3.zero;
            // Each frame probes only one of the four compass directions, chosen at random.
            Vector3 outDirection = Quaternion.AngleAxis(Mathf.FloorToInt(Random.value * 4) * 90, Vector3.up) * Vector3.forward;
            Vector3 testPosition = transform.position + outDirection * Props.PushAwayDistance;
            if (!TableManager.instance.IsOverTablePoly(testPosition, true))
            {
                pushAway = outDirection * -1;
            }

            poiVector = Vector3.zero;
            float nearestDistance = float.MaxValue;

            for (int i = 0; i < SeedMushroom.AllMushrooms.Count; i++)
            {
                Vector3 toPoint = SeedMushroom.AllMushrooms[i].transform.position - transform.position;
                float toPointDistance = toPoint.magnitude;

                if (toPointDistance < nearestDistance)
                {
                    nearestDistance = toPointDistance;
                    poiVector = toPoint;
                }


            }

            // A white ball within FlockMinDistance replaces the mushroom target, and the second
            // ball wins if both are close. This happens only when a mushroom target exists.
            if (poiVector != Vector3.zero)
            {
                if (BallPerson.WhiteBall1 != null)
                {
                    float distanceToWhite = Vector3.Distance(BallPerson.WhiteBall1.GetPosition(), transform.position);

                    if (distanceToWhite < Props.FlockMinDistance)
                    {
                        poiVector = BallPerson.WhiteBall1.GetPosition() - transform.position;
                    }
                }

                if (BallPerson.WhiteBall2 != null)
                {
                    float distanceToWhite = Vector3.Distance(BallPerson.WhiteBall2.GetPosition(), transform.position);

                    if (distanceToWhite < Props.FlockMinDistance)
                    {
                        poiVector = BallPerson.WhiteBall2.GetPosition() - transform.position;
                    }
                }
            }

            float poiVectorMagnitude = poiVector.magnitude;
            // Targets closer than MinPOIDist give no pull. Other targets become unit directions,
            // so POIFactor alone sets how strong the pull is.
            if (poiVectorMagnitude < Props.MinPOIDist)
            {
                poiVector = Vector3.zero;
            }
            else
            {
                poiVector.Normalize();
            }

            transform.position = new Vector3(transform.position.x, Props.Height, transform.position.z);
            sprite.transform.LookAt(Camera.main.transform.position, Vector3.up);
        }
    }

    Vector3 auxVelocity;
    public void SetInitialVelocity(Vector3 v)
    {
        // Kept apart from velocity, so it escapes the length cap in FixedUpdate and fades on its
        // own.
        auxVelocity = v;
    }

    public void Fix()
    {
        isFixed = true;
    }

    private void FixedUpdate()
    {
        if (isFixed) return;

        // Each term applies only above a squared length of 0.1, about 0.32 in length. For
        // separation, this means average offsets beyond about 3.16 units add nothing.
        if (toCentre.sqrMagnitude > 0.1f)
        {
            velocity += toCentre * Props.CentreForce;
        }

        if (away.sqrMagnitude > 0.1f)
        {
            velocity += away * Props.SeperationForce;
        }

        if (pushAway.sqrMagnitude > 0.1f)
        {
            velocity += pushAway * Props.pushAwayFactor;
        }

        if (poiVector.sqrMagnitude > 0.1f)
        {
            velocity += poiVector * Props.POIFactor;
        }

        velocity.y = 0;

        // Damping and then capping the length at 1 limits the steering speed. auxVelocity is added
        // after the cap and fades by 0.9 per step: 100, 90, 81.
        velocity = velocity * Props.VelocityDecreaseFactor;
        float velmag = velocity.magnitude;
        if (velmag > 1)
        {
            velocity /= velmag;
        }

        velocity += auxVelocity;

        auxVelocity = auxVelocity * Props.VelocityDecreaseFactor;

        // Facing priority: an edge push turns the spore halfway per step, then comes the target
        // direction, then the flock heading with AlignmentLerp.
        float alignmentLerp = Props.AlignmentLerp;
        if (pushAway.sqrMagnitude > 0.1f)
        {
            forward = pushAway.normalized;
            alignmentLerp = 0.5f;
        }
        else if (poiVector.sqrMagnitude > 0.1f)
        {
            forward = poiVector.normalized;
        }

        // The spore always moves along its facing as well as its velocity, by a fixed amount per
        // physics tick that is not scaled by time.
        Vector3 movement = (velocity + transform.forward) * Props.Speed;

        Debug.DrawRay(transform.position, velocity * 10, Color.red);
        Debug.DrawRay(transform.position + transform.right * 0.2f, transform.forward * 10, Color.blue);
        Debug.DrawRay(transform.position - transform.right * 0.2f, pushAway * 10, Color.yellow);
        Debug.DrawRay(transform.position + transform.right * 0.4f, movement * 10, Color.green);

        if (forward.sqrMagnitude > 0.1f)
        {

            transform.localRotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(forward), alignmentLerp);
        }
        transform.position += movement;
    }
}

/*
 * Moves spores that drift over the table as a flock and settle into matching receptor shapes. Each
 * spore adds itself to a shared static list in Awake and removes itself in OnDestroy. FixedUpdate
 * reads that list to pull each spore toward nearby spores and push apart ones that get too close.
 * The same step also reacts to balls, steers toward unused receptors of the same SporeType, pushes
 * back from the table edges and adds a starting push. Once a receptor is claimed, the spore stops
 * flocking, glides into it, tints it and shrinks until it destroys itself.
 */
using System.Collections.Generic;
using UnityEngine;
using Rugs;

public class MushroomSpore : MonoBehaviour {

    /// <summary>
    /// Shared by every spore. The first Awake creates it, and every spore's FixedUpdate walks it
    /// for flocking.
    /// </summary>
    private static List<MushroomSpore> mushroomSpores = null;
    private Vector3 velocity = Vector3.zero;
    private Vector3 distance;
    private Vector3 tv;
    public Transform fanTransform;
    /// <summary>
    /// Starts at 0 and scales the spore-to-spore forces. It rises by 0.5 per second, so it reaches
    /// 1 after about 2 seconds.
    /// </summary>
    private float multiplier;
    private float shapeYRotation;
    public float applyForceForXSeconds = 3f;
    public Vector3 startingForce = Vector3.forward * 10f;
    public Transform shapeTransform;
    public Color color;
    public SporeProperties props;
    /// <summary>
    /// Stays null while flocking. Once set, FixedUpdate only runs the settling branch.
    /// </summary>
    private MushroomSporeReseptorShape chosenShape;
    public SporeType sporeType;

    public enum SporeType
    {
        Triangle,
        Circle
    }


    void Awake()
    {
        chosenShape = null;
        if (mushroomSpores == null)
        {
            mushroomSpores = new List<MushroomSpore>();
        }
        mushroomSpores.Add(this);
        tv = Vector3.zero;
        velocity = Vector3.zero;
    }

    void OnDestroy()
    {
        mushroomSpores.Remove(this);
    }


    // Use this for initialization
    void Start()
    {
        tv = this.transform.position;
        // Puts the spore at 5.5 above the table surface, whatever height it spawned at.
        tv.y = TableManager.instance.GetTableY() + 5.5f;
        this.transform.position = tv;
    }

    void FixedUpdate()
    {
        if (chosenShape != null)
        {
            this.transform.position = Vector3.Lerp(this.transform.position, chosenShape.transform.position, Time.deltaTime * 2f);
            // Shrinks the spore by 2% per fixed step. From a scale of 1 it drops below 0.01 after
            // about 228 steps, and then the object is destroyed.
            this.transform.localScale *= 0.98f;
            chosenShape.sr.color = Color.Lerp(chosenShape.sr.color, color, Time.deltaTime);
            fanTransform.eulerAngles += Vector3.back * (1f + velocity.magnitude) * Time.deltaTime * 100f;
            if (this.transform.localScale.x < 0.01f)
            {
                Destroy(this.gameObject);
            }
            return;
        }

        // The limits are squared so they can be compared with sqrMagnitude without taking square
        // roots.
        float sqrMaxDistance = props.maxDistance * props.maxDistance;
        float sqrShroomBallMaxDist = props.ballMaxDistance * props.ballMaxDistance;
        // Damps the velocity on every step, so it fades once forces stop.
        velocity *= props.VelocityDecreaseFactor;

        int i = mushroomSpores.Count;
        MushroomSpore other;
        while (--i >= 0)
        {
            other = mushroomSpores[i];
            if (other == this)
            {
                continue;
            }
            //move
            distance = this.transform.position - other.transform.position;
            // Zeroing y makes only horizontal separation count.
            distance.y = 0;
            if (distance.sqrMagnitude > sqrMaxDistance)
            {
                continue;
            }

            // The distance points from the other spore to this one, so subtracting it pulls the
            // spores together.
            velocity -= distance.normalized * props.JoiningForce * multiplier;


            // When the helper reports a push, it writes that push into tv. The vertical part of tv
            // is removed before it is added to velocity.
            if (RugsUtilities.GetPushForceRelativeToDist(this.transform.position, other.transform.position, ref tv,
                props.pushAppartDistance,
                props.pushAppartForce * multiplier,
                0.15f))
            {
                tv.y = 0;
                velocity += tv;
            }
        }

        if (multiplier < 1f)
        {
            multiplier += Time.deltaTime * 0.5f;
            if (multiplier >= 1f)
            {
                multiplier = 1f;
            }
        }


        //balls push
        for (int b = 0; b < BallManager.GetBallCount(); b++)
        {
            BallPerson pb = BallManager.GetBall(b);

            distance = this.transform.position - pb.GetPosition();
            if (distance.sqrMagnitude > sqrShroomBallMaxDist)
            {
                continue;
            }

            // Unlike the spore pull, this pull toward a ball is not scaled by multiplier, and its
            // distance keeps its height.
            velocity -= distance.normalized * props.JoiningForce;
            float pushForce = props.pushAppartBallForce;
            // A ball that is not standing pushes ten times as hard.
            if (!pb.isStanding())
            {
                pushForce *= 10f;
            }
            if (RugsUtilities.GetPushForceRelativeToDist(this.transform.position, pb.GetPosition(), ref tv,
                props.pushAppartBallDistance,
                pushForce,
                0.3f))
            {
                tv.y = 0;
                velocity += tv;
            }
        }



        sqrShroomBallMaxDist = props.reseptorMaxDist * props.reseptorMaxDist;
        for (int b = 0; b < MushroomSporeReseptorShape.shapes.Count; b++)
        {
            MushroomSporeReseptorShape shape = MushroomSporeReseptorShape.shapes[b];

            if (shape.used || shape.type != this.sporeType)
            {
                continue;
            }

            distance = this.transform.position - shape.transform.position;
            distance.y = 0;
            if (distance.sqrMagnitude > sqrShroomBallMaxDist)
            {
                continue;
            }

            float dis = distance.magnitude;
            distance /= dis;
            // The force falls off linearly to 0 at reseptorMaxDist. For example, with a max of 20,
            // an attraction of 4 and a distance of 10, the force is (1 - 0.5) * 4 = 2. Within 6
            // units it is fixed at 1.
            float force = (1f - dis / props.reseptorMaxDist) * props.reseptorAttractionForce;
            if (dis < 6)
            {
                force = 1f;
            }

            velocity -= distance * force;
            // Marking the shape used makes every other spore skip it. The break stops this spore
            // from being drawn toward other shapes.
            if (dis < props.reseptorMinDist)
            {
                chosenShape = shape;
                chosenShape.used = true;
                break;
            }
        }



        if (this.transform.position.x > TableManager.instance.maxXBound - 6f)
        {
            // Pushes back in proportion to how far the spore is inside the 6-unit margin. With
            // maxXBound 50 and x at 47, velocity.x drops by 0.03 on each step.
            velocity.x -= (this.transform.position.x - TableManager.instance.maxXBound + 6f) * 0.01f;
        }
        else if (this.transform.position.x < TableManager.instance.minXBound + 6f)
        {
            velocity.x -= (this.transform.position.x - TableManager.instance.minXBound - 6f) * 0.01f;
        }

        if (this.transform.position.z > TableManager.instance.maxZBound - 6f)
        {
            velocity.z -= (this.transform.position.z - TableManager.instance.maxZBound + 6f) * 0.01f;
        }
        else if (this.transform.position.z < TableManager.instance.minZBound + 6f)
        {
            velocity.z -= (this.transform.position.z - TableManager.instance.minZBound - 6f) * 0.01f;
        }

        //starting force
        if (applyForceForXSeconds > 0f)
        {
            // The public field is used up as a countdown, so the starting push only acts while it
            // is above zero.
            applyForceForXSeconds -= Time.deltaTime;
            velocity += startingForce * Time.deltaTime;
        }


        shapeYRotation += velocity.x * Time.deltaTime * 10f;

        this.transform.position += velocity * Time.deltaTime;
        shapeTransform.eulerAngles = Vector3.back * velocity.x * 10f + Vector3.up * shapeYRotation;
        fanTransform.eulerAngles += Vector3.back * (1f + velocity.magnitude) * Time.deltaTime * 100f;
    }
}

/*
 * Models a polygonal crop field that balls can tunnel through and cut down. A ball that hits the
 * outline while moving, or is cued toward it after coming to rest against it, is handed to a
 * pooled FieldTraveller. The traveller drives the ball hidden across the field and, on leaving,
 * calls Slice, which cuts the outline along the straight chord between the entry and exit edge
 * points and keeps the side holding more beasts. FieldBeasts roam inside, steer away from the
 * edge, chase a traveller whose path they cross and make it Fail. edgePoly.positions is the shared
 * working outline; every change is copied into topPoly and topPolyTrim, and pooled FieldOpenAnim
 * sprites mark the traveller's trail on a 0.2 s tick.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rugs;

/// <summary>
/// Unity component owning the outline, the three object pools and the collision entry points;
/// everything except Awake and OnDestroy relies on the lists and components that Start sets up.
/// </summary>
public class FarmField : MonoBehaviour
{
    /// <summary>
    /// Caps how many balls can cross the field at once: Start builds exactly this many travellers,
    /// and BallCollisionEntering ignores a hit when none is free.
    /// </summary>
    private const int MAX_TRAVELLERS = 2;

    /// <summary>
    /// Pool of idle travellers; one is taken from the end in BallCollisionEntering and FixedUpdate
    /// returns it once it reports finished.
    /// </summary>
    private List<FieldTraveller> fieldTravellersInactive; //ready to go a travelling
    /// <summary>
    /// Travellers currently carrying a ball; each is updated every fixed step.
    /// </summary>
    private List<FieldTraveller> fieldTravellers;

    /// <summary>
    /// Beasts currently active in this field; FieldBeast.Update removes itself from this list when
    /// it leaves the outline or the field completes.
    /// </summary>
    private List<FieldBeast> fieldBeasts;
    /// <summary>
    /// Finished beasts kept for reuse by OnCollisionEnter, which creates a new one only when this
    /// list is empty.
    /// </summary>
    private List<FieldBeast> fieldBeastsInactive;


    /// <summary>
    /// Working outline of the field; Slice rewrites its positions array, and the other two polys
    /// are overwritten from it after every change.
    /// </summary>
    private RugsPolyFlatLine edgePoly;
    private RugsPolyFilled topPoly;
    private RugsPolyFlatLine topPolyTrim;

    /// <summary>
    /// Taken from the children in Start; bursts are emitted here on entry, cuts, bites and jumps.
    /// </summary>
    [HideInInspector]
    public ParticleSystem myParticleSystem;
    /// <summary>
    /// Prefab instantiated once per FieldBeast for its moving sprite and Animator.
    /// </summary>
    public GameObject ruffleResouce;
    /// <summary>
    /// Prefab instantiated once per FieldTraveller for its sprite.
    /// </summary>
    public GameObject ruffleResouceTraveler;

    /// <summary>
    /// Frames picked at random 30 times per second for the traveller and beast sprites.
    /// </summary>
    public Sprite[] ruffleSprites;
    /// <summary>
    /// Trail animation frames, handed to the static FieldOpenAnim.openLineSprites in Start.
    /// </summary>
    public Sprite[] openLineSprites;

    /// <summary>
    /// Registry of live fields: each Awake adds itself, OnDestroy removes it and sets the list back
    /// to null when it empties, and Slice drops a field once it completes.
    /// </summary>
    public static List<FarmField> farmFields = null;

    public int numBeasts;
    /// <summary>
    /// One FieldBeast is created per entry in Start, at a random point inside the field.
    /// </summary>
    public BallPerson[] beastBalls;

    //rendering
    [HideInInspector]
    public bool completed;
    /// <summary>
    /// Countdown for the 0.2 s tick in FixedUpdate; adding 0.2 rather than resetting it keeps any
    /// overshoot, so the average rate stays at five ticks per second.
    /// </summary>
    private float frameTime;


    //collision
    private BallPerson whiteBallColliding;
    /// <summary>
    /// Player balls resting against the field and subscribed to their cue event; OnCollisionExit or
    /// the cue itself unsubscribes them.
    /// </summary>
    private List<BallPerson> whiteBallsColliding;

    /// <summary>
    /// Balls that have just left the field and must not re-enter at once. FixedUpdate removes only
    /// the oldest entry per 0.2 s tick, so a single entry is cleared within about 0.2 s, while the
    /// third of three entries waits about three ticks.
    /// </summary>
    internal List<BallPerson> ignoreCollisionsFromTheseBalls = new List<BallPerson>();
    /// <summary>
    /// When a cut leaves fewer outline points than this, Slice marks the field completed, ends
    /// every beast and hides the meshes.
    /// </summary>
    public int DeadSize = 180;



    /// <summary>
    /// Keeps the input's y and replaces x and z with the closest point on the edge outline, found
    /// by the utility through its out parameters.
    /// </summary>
    internal Vector3 GetClosestPoint(Vector3 vector3)
    {
        float outx = 0, outzz = 0;
        RugsUtilities.getClosestPointIndexOnVectorPoly( ref this.edgePoly.positions, vector3.x, vector3.z, ref outx, ref outzz, false);
        vector3.x = outx;
        vector3.z = outzz;
        return vector3;
    }

    /// <summary>
    /// Idle trail marks; Start fills it with FieldAnimCount entries, and FixedUpdate returns marks
    /// whose sprite has turned itself off.
    /// </summary>
    private List<FieldOpenAnim> fieldOpenAnimsInactive;
    private List<FieldOpenAnim> fieldOpenAnimsActive;

    /// <summary>
    /// Size of the trail pool built in Start.
    /// </summary>
    private int FieldAnimCount = 100;
    /// <summary>
    /// Raised by FieldTraveller.End after a cut; pointsLopped is the count of original outline
    /// points removed, as returned by Slice.
    /// </summary>
    public delegate void FieldSliceDelegate(BallPerson bp, int pointsLopped);
    public FieldSliceDelegate OnFieldSlicedDelegate;


    /// <summary>
    /// Takes the last idle mark, moves it to the active list and restarts its animation at the
    /// given position and yaw. It relies on the pool still holding a mark.
    /// </summary>
    public FieldOpenAnim DropNewFieldOpen(Vector3 position, float direction)
    {
        FieldOpenAnim newFieldOpenAnim = this.fieldOpenAnimsInactive[this.fieldOpenAnimsInactive.Count - 1];
        this.fieldOpenAnimsInactive.RemoveAt(this.fieldOpenAnimsInactive.Count - 1);
        this.fieldOpenAnimsActive.Add(newFieldOpenAnim);
        newFieldOpenAnim.Setup(position, direction);
        return newFieldOpenAnim;
    }

    /// <summary>
    /// Registers the field and creates the collision list here rather than in Start, because
    /// OnCollisionEnter and OnCollisionExit read it.
    /// </summary>
    void Awake()
    {
        if(farmFields == null)
        {
            farmFields = new List<FarmField>();
        }
        farmFields.Add(this);
        this.whiteBallsColliding = new List<BallPerson>();
    }

    /// <summary>
    /// Leaves the static registry and unsubscribes every handler of OnFieldSlicedDelegate. It loops
    /// over a copied invocation list because each -= replaces the delegate.
    /// </summary>
    void OnDestroy()
    {
        if(farmFields != null)
        {
            farmFields.Remove(this);
            if(farmFields.Count == 0)
            {
                farmFields = null;
            }
        }

        if(this.OnFieldSlicedDelegate != null)
        {
            System.Delegate[] delegateListCopy = this.OnFieldSlicedDelegate.GetInvocationList();
            for (int i = 0; i < delegateListCopy.Length; i++)
            {
                OnFieldSlicedDelegate -= (FieldSliceDelegate)delegateListCopy[i];
            }
        }
    }

    // Use this for initialization
    void Start()
    {
        // Start: fetches the three polys, fills the traveller, beast and trail pools, and resets
        // all three outlines to the authored edge points.
        this.completed = false;

        this.edgePoly = this.GetComponent<RugsPolyFlatLine>();
        this.topPoly = this.GetComponentInChildren<RugsPolyFilled>();
        this.topPolyTrim = this.topPoly.transform.GetComponentInChildren<RugsPolyFlatLine>();

        this.myParticleSystem = this.GetComponentInChildren<ParticleSystem>();


        this.fieldTravellers = new List<FieldTraveller>();
        this.fieldTravellersInactive = new List<FieldTraveller>(FarmField.MAX_TRAVELLERS);
        for (int i = 0; i < FarmField.MAX_TRAVELLERS; i++)
        {
            this.fieldTravellersInactive.Add(new FieldTraveller(this));
        }

        // Smoothing and subdivision are switched off on every poly before their positions arrays
        // are overwritten below.
        if (this.topPolyTrim != null)
        {
            this.topPolyTrim.smoothing = false;
            this.topPolyTrim.subdivide = false;
        }

        this.topPoly.smoothing = false;
        this.edgePoly.subdivide = false;
        this.edgePoly.smoothing = false;
        

        this.fieldBeasts = new List<FieldBeast>();
        this.fieldBeastsInactive = new List<FieldBeast>();
        // Each beast starts at a point 25–75% of the way between a random outline point in the
        // first half and one in the second half. For 200 positions, a is in 0..98 and b in
        // 101..197, since the integer Random.Range excludes its upper bound.
        for (int i = 0; i < this.beastBalls.Length; i++)
        {
            int a = UnityEngine.Random.Range(0, this.edgePoly.positions.Length/2 - 1);
            int b = UnityEngine.Random.Range(this.edgePoly.positions.Length / 2 + 1, this.edgePoly.positions.Length - 2);
            Vector3 randPoint = Vector3.Lerp(this.edgePoly.positions[a], this.edgePoly.positions[b], UnityEngine.Random.Range(0.25f, 0.75f));
            this.fieldBeasts.Add(new FieldBeast(this, randPoint, this.beastBalls[i]));
        }
        
        // Rebuilds the working outline from the authored points, so the field always starts from
        // its full shape.
        System.Array.Resize(ref this.edgePoly.positions, this.edgePoly.pointCount);
        System.Array.Copy(this.edgePoly.points, this.edgePoly.positions, this.edgePoly.pointCount);
        this.edgePoly.NotifyChanged();

        // The filled top and its trim are forced to match the edge outline point for point.
        this.topPoly.isDirty = true;
        System.Array.Resize(ref this.topPoly.positions, this.edgePoly.positions.Length);
        System.Array.Copy(this.edgePoly.positions, this.topPoly.positions, this.edgePoly.positions.Length);
        this.topPoly.NotifyChanged();

        if (this.topPolyTrim != null)
        {
            this.topPolyTrim.isDirty = true;
            System.Array.Resize(ref this.topPolyTrim.positions, this.edgePoly.positions.Length);
            System.Array.Copy(this.edgePoly.positions, this.topPolyTrim.positions, this.edgePoly.positions.Length);
            this.topPolyTrim.NotifyChanged();
        }

        // This field is static, so every FieldOpenAnim uses the sprites of whichever field ran
        // Start last.
        FieldOpenAnim.openLineSprites = this.openLineSprites;
        this.fieldOpenAnimsInactive = new List<FieldOpenAnim>();
        this.fieldOpenAnimsActive = new List<FieldOpenAnim>();
        for (int i = 0; i < this.FieldAnimCount; i++)
        {
            this.fieldOpenAnimsInactive.Add(new FieldOpenAnim(this.topPoly.transform, this.topPoly.color));
        }
    }

    /// <summary>
    /// Runs the travellers and beasts each physics step, and the trail marks and the re-entry list
    /// on the slower 0.2 s tick.
    /// </summary>
    void FixedUpdate()
    {
        if (this.fieldTravellers != null)
        {
            // Iterates backwards so RemoveAt does not skip the next traveller.
            for (int i = this.fieldTravellers.Count - 1; i >= 0; i--)
            {
                FieldTraveller f = this.fieldTravellers[i];
                f.Update();
                if (f.finished == true)
                {
                    this.fieldTravellers.RemoveAt(i);
                    this.fieldTravellersInactive.Add(f);
                }
            }
        }

        if (this.fieldBeasts != null)
        {
            // Backwards because FieldBeast.Update may remove itself from fieldBeasts during this
            // loop.
            for (int i = this.fieldBeasts.Count - 1; i >= 0; i--)
            {
                FieldBeast f = this.fieldBeasts[i];
                f.Update();
            }
        }

        this.frameTime -= Time.deltaTime;
        if (this.frameTime <= 0)
        {
            if(this.ignoreCollisionsFromTheseBalls.Count > 0)
            {
                this.ignoreCollisionsFromTheseBalls.RemoveAt(0);
            }
            // Each tick moves every mark one animation frame; a mark whose sprite disabled itself
            // after rewinding to frame -1 goes back to the pool.
            for (int i = this.fieldOpenAnimsActive.Count - 1; i >= 0; i--)
            {
                FieldOpenAnim f = this.fieldOpenAnimsActive[i];
                f.Update();

                if (f.sr.enabled == false)
                {
                    this.fieldOpenAnimsActive.RemoveAt(i);
                    this.fieldOpenAnimsInactive.Add(f);
                }
            }
            this.frameTime += 0.2f;
        }
    }

    /// <summary>
    /// Cuts the outline along a straight chord between edge indices from and to, and returns how
    /// many original outline points were discarded. Callers pass the traveller's entry and exit
    /// indices; their order does not matter because they are swapped into ascending order first.
    /// </summary>
    int Slice(int from, int to, Color color)
    {
        if (from > to)
        {
            int hold = to;
            to = from;
            from = hold;
        }

        // Before indexing, positions is rebuilt from the authored points whenever its length
        // differs from pointCount, as Start does.
        if (this.edgePoly.positions.Length != this.edgePoly.pointCount)
        {
            System.Array.Resize(ref this.edgePoly.positions, this.edgePoly.pointCount);
            System.Array.Copy(this.edgePoly.points, this.edgePoly.positions, this.edgePoly.pointCount);
        }

        Vector3 aa = this.edgePoly.positions[from];
        Vector3 bb = this.edgePoly.positions[to];
        Vector3 diff = bb - aa;

        float distance = diff.magnitude;
        // New chord points are spaced distanceBetweenPoints apart. For example, a 30-unit chord
        // with a spacing of 3 gives 10 points at aa + diff*i for i = 0..9. The chord stops one
        // step short of bb, because bb itself stays in the kept tail.
        int pointsToCreate = (int)Mathf.Floor(distance / this.edgePoly.distanceBetweenPoints);
        diff /= pointsToCreate;

        Vector3[] newPoints = new Vector3[pointsToCreate];
        for (int i = 0; i < pointsToCreate; i++)
        {
            newPoints[i] = aa + diff * i;
        }

        int pointsIsInCount = 0;
        int pointsIsNotInCount = 0;
        Vector3[] testA, testB;
            // Candidate A keeps everything outside from..to: the positions before from, then the
            // chord, then the positions from to onward. BRand is the number of original points it
            // keeps. With 200 points, from = 40, to = 90 and 10 chord points, BRand = 150 and
            // testA holds 160 points.
            int BRand = this.edgePoly.positions.Length - (to - from);
            int ARand = pointsToCreate + BRand;
            testA = new Vector3[ARand];

            System.Array.Copy(this.edgePoly.positions, 0, testA, 0, from);
            System.Array.Copy(newPoints, 0, testA, from, pointsToCreate);
            System.Array.Copy(this.edgePoly.positions, to, testA, from+pointsToCreate , this.edgePoly.positions.Length - to);

            // Beasts inside candidate A are counted for it, and every other beast is counted for
            // the other piece.
            for (int i = 0; i < this.fieldBeasts.Count; i++)
            {
                FieldBeast f = this.fieldBeasts[i];
                if (RugsUtilities.IsPointInsidePoly2D(ref testA, f.position.x, f.position.z) == true)
                {
                    pointsIsInCount++;
                }
                else
                {
                    pointsIsNotInCount++;
                }
            }
        
        // The piece with more beasts survives. On a tie, including no beasts at all, the piece
        // keeping more original points survives: in the example, 150 against 50 keeps A.
        bool takeNewPoly = true;
        if (pointsIsInCount < pointsIsNotInCount)
        {
            //refuses the change as less beasts are in new poly
            takeNewPoly = false;
        }
        else if (pointsIsNotInCount == pointsIsInCount)
        {
            //base descision on if new poly is smaller
            if (BRand < this.edgePoly.positions.Length - BRand)
            {
                // Otherwise candidate B is used, which is the from..to stretch closed by the
                // chord.
                takeNewPoly = false;
            }
        }

        // explode counts the discarded original points: to - from when A is kept, or length - (to
        // - from) when B is kept.
        int explode = 0;
        if (takeNewPoly)
        {
            // Bursts run along the discarded edge stretch from..to, with a second burst at a
            // random point partway into the field. In multiplayer the particles are tinted with
            // the cutting ball's colour.
            explode = this.edgePoly.positions.Length - BRand;

            ParticleSystem.EmitParams emitParams;
            emitParams = new ParticleSystem.EmitParams();
            if (GameController.Instance.GameMode == GameController.GameModes.Multiplayer)
            {
                emitParams.startColor = color;
            }
            for (int i = from; i <= to; i++)
            {
                Vector3 emitFrom = edgePoly.positions[i];
                emitFrom.y = this.topPoly.transform.position.y;
                emitParams.position = emitFrom;
                this.myParticleSystem.Emit(emitParams, 18);

                emitFrom = Vector3.Lerp(emitFrom, edgePoly.positions[UnityEngine.Random.Range(0, edgePoly.positions.Length)], UnityEngine.Random.Range(0.2f, 0.8f));
                emitFrom.y = this.topPoly.transform.position.y;
                emitParams.position = emitFrom;
                this.myParticleSystem.Emit(emitParams, 14);
            }

            System.Array.Resize(ref this.edgePoly.positions, testA.Length);
            System.Array.Copy(testA, this.edgePoly.positions, testA.Length);
        }
        else
        {
            // Candidate B is the reversed chord followed by positions[from..to). Reversing makes
            // the chord run from near bb back to aa, so the loop continues straight into
            // positions[from] and closes at positions[to-1].
            BRand = to - from;
            ARand = pointsToCreate + BRand;
            explode = this.edgePoly.positions.Length - BRand;
            testB = new Vector3[ARand];
            System.Array.Reverse(newPoints);

            System.Array.Copy(newPoints, 0, testB, 0, pointsToCreate);
            System.Array.Copy(this.edgePoly.positions, from, testB, pointsToCreate, to - from);

            System.Array.Resize(ref this.edgePoly.positions, testB.Length);
            System.Array.Copy(testB, this.edgePoly.positions, testB.Length);

            ParticleSystem.EmitParams emitParams;
            emitParams = new ParticleSystem.EmitParams();
            if (GameController.Instance.GameMode == GameController.GameModes.Multiplayer)
            {
                emitParams.startColor = color;
            }
            // Here the discarded piece is candidate A, so the bursts trace its points instead.
            for (int i = testA.Length - 1; i >= 0; i--)
            {
                Vector3 emitFrom = testA[i];
                emitFrom.y = this.topPoly.transform.position.y;
                emitParams.position = emitFrom;
                this.myParticleSystem.Emit(emitParams, 18);

                emitFrom = Vector3.Lerp(emitFrom, testA[UnityEngine.Random.Range(0, testA.Length)], UnityEngine.Random.Range(0.2f, 0.8f));
                emitFrom.y = this.topPoly.transform.position.y;
                emitParams.position = emitFrom;
                this.myParticleSystem.Emit(emitParams, 14);
            }
        }

        // Cuts that discard more than 12 points play the large clearing sound.
        if (explode > 12)
        {
            BallPerson.WhiteBall1.PlaySound("LONGCROPS_CROPS_CLEARED_LARGE");
        }
        else
        {
            BallPerson.WhiteBall1.PlaySound("LONGCROPS_CROPS_CLEARED_SMALL");
        }

        this.edgePoly.NotifyChanged();

        // The top fill and the trim copy the new outline so all three meshes stay in step.
        this.topPoly.isDirty = true;
        System.Array.Resize(ref this.topPoly.positions, this.edgePoly.positions.Length);
        System.Array.Copy(this.edgePoly.positions, this.topPoly.positions, this.edgePoly.positions.Length);
        this.topPoly.NotifyChanged();

        if (this.topPolyTrim != null)
        {
            this.topPolyTrim.isDirty = true;
            System.Array.Resize(ref this.topPolyTrim.positions, this.edgePoly.positions.Length);
            System.Array.Copy(this.edgePoly.positions, this.topPolyTrim.positions, this.edgePoly.positions.Length);
            this.topPolyTrim.NotifyChanged();
        }



        // The field completes below DeadSize points. It leaves the registry, its beasts end
        // without jumping and move to the inactive list, the edge moves to a layer balls ignore,
        // and all meshes are hidden.
        if (this.edgePoly.positions.Length < this.DeadSize)
        {
            farmFields.Remove(this);
            this.completed = true;
            for (int i = this.fieldBeasts.Count - 1; i >= 0; i--)
            {
                this.fieldBeasts[i].End(false);
            }
            this.fieldBeastsInactive.AddRange(this.fieldBeasts);
            this.fieldBeasts.Clear();

            this.edgePoly.gameObject.layer = KEY.LAYER_IGNORE_BALL;
            this.edgePoly.GetComponent<MeshRenderer>().enabled = false;
            this.topPoly.GetComponent<MeshRenderer>().enabled = false;
            if(this.topPolyTrim != null)
            {
                this.topPolyTrim.GetComponent<MeshRenderer>().enabled = false;
            }
        }


        return explode;
    }


    /// <summary>
    /// Subscribed by OnCollisionEnter for player balls resting against the field. When the ball is
    /// cued, it unsubscribes, and it starts a crossing only if the shot's XZ direction points
    /// toward the nearest edge point (positive dot product). The edge offset then serves as the
    /// entry offset.
    /// </summary>
    public void BallCueuedDelegate(BallPerson whiteBall, BallPerson target, Vector3 firePower)
    {
        if(this.whiteBallsColliding.Contains(whiteBall))
        {
            this.whiteBallsColliding.Remove(whiteBall);
            whiteBall.whiteBallController.OnDelegateWhiteBallCueued -= BallCueuedDelegate;
        }

        Vector3 offset = this.GetClosestPoint(whiteBall.GetPosition()) - whiteBall.GetPosition();
        if (RugsUtilities.DotXZ(offset.normalized, firePower.normalized) > 0)
        {
            BallCollisionEntering(whiteBall, offset);
        }
    }

    /// <summary>
    /// Drops the cue subscription when a resting player ball moves off the field without being shot
    /// into it.
    /// </summary>
    private void OnCollisionExit(Collision col)
    {
        BallPerson bp = BallPersonHelpers.GetBallPersonFromCollision(col);
        if (bp != null && this.whiteBallsColliding.Contains(bp))
        {
            bp.whiteBallController.OnDelegateWhiteBallCueued -= BallCueuedDelegate;
            this.whiteBallsColliding.Remove(bp);
        }
    }

    /// <summary>
    /// Starts a crossing if a traveller is free and the ball is not on the re-entry list. A ball
    /// with no recorded velocity is given 90 units along the offset toward the edge. That velocity
    /// is written to the ball even if AddBall refuses it, and in that case the traveller stays in
    /// the pool.
    /// </summary>
    void BallCollisionEntering(BallPerson bp, Vector3 offset)
    {
        if (this.fieldTravellersInactive.Count > 0)
        {
            if (ignoreCollisionsFromTheseBalls.Contains(bp) == false)
            {
                FieldTraveller newFieldTraveller = this.fieldTravellersInactive[this.fieldTravellersInactive.Count - 1];

                if(bp.velocityLastUpdate == Vector3.zero)
                {
                    bp.velocityLastUpdate = offset.normalized * 90;
                }
                bp.rb.velocity = bp.velocityLastUpdate;

                bool result = newFieldTraveller.AddBall(bp, bp.velocityLastUpdate, offset);
                if (result == true)
                {
                    this.fieldTravellersInactive.RemoveAt(this.fieldTravellersInactive.Count - 1);
                    this.fieldTravellers.Add(newFieldTraveller);
                    bp.PlaySound("LONGCROPS_WHITEBALL_ENTER_CROPS");
                }
            }
        }
    }

    /// <summary>
    /// Sorts hits into three cases: a moving ball tries to cross; a standing ball with the
    /// field-beast behaviour becomes or refreshes a FieldBeast; a standing player ball without it
    /// waits for its cue shot.
    /// </summary>
    private void OnCollisionEnter(Collision col)
    {
        BallPerson bp = BallPersonHelpers.GetBallPersonFromCollision(col);

        if (bp != null)
        {
            if (bp.isStanding() == false)
            {
                BallCollisionEntering(bp, col.contacts[0].point - bp.GetPosition());
            }
            else
            {
                BallBehaviourFieldBeast behaviour = (BallBehaviourFieldBeast)bp.GetBehaviourByType(typeof(BallBehaviourFieldBeast));
                if(behaviour != null)
                {
                    // A ball already held by an active beast is re-added to that beast instead of
                    // getting a second one.
                    for (int i = 0; i < this.fieldBeasts.Count; i++)
                    {
                        if(this.fieldBeasts[i].bp == bp)
                        {
                            this.fieldBeasts[i].AddBeast(bp, behaviour);
                            return;
                        }
                    }

                    // The inactive beast pool grows on demand, so this path never runs out of
                    // beasts.
                    if (this.fieldBeastsInactive.Count <= 0)
                    {
                        this.fieldBeastsInactive.Add(new FieldBeast(this, bp.GetPosition(), bp));
                    }

                    FieldBeast fb = this.fieldBeastsInactive[this.fieldBeastsInactive.Count - 1];
                    fb.position = bp.GetPosition();
                    fb.AddBeast(bp, behaviour);
                    this.fieldBeasts.Add(fb);
                    this.fieldBeastsInactive.RemoveAt(this.fieldBeastsInactive.Count - 1);
                }
                else
                {
                    if(bp.playerControlled == true)
                    {
                        if(this.whiteBallsColliding.Contains(bp) == false)
                        {
                            this.whiteBallsColliding.Add(bp);
                            // Asks the controller to apply the cue shot to the last velocity,
                            // which BallCollisionEntering then reads through velocityLastUpdate.
                            bp.whiteBallController.applyFireToLastVelocity = true;
                            bp.whiteBallController.OnDelegateWhiteBallCueued += BallCueuedDelegate;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Carries one ball across the field. AddBall decides whether the ball can enter, Update drives
    /// it every fixed step, and the crossing ends in End (the ball exits and the field is cut) or
    /// Fail (the entry timed out or a beast caught the ball). Instances are pooled and reused.
    /// </summary>
    public class FieldTraveller
    {
        public BallPerson bp;
        public SpriteRenderer sr;
        /// <summary>
        /// Entry point in the field's local space, used as the start of the travelled-path segment
        /// in doesBeastCrossLine.
        /// </summary>
        public Vector3 entryPosition;// entry point
        /// <summary>
        /// Edge index near the entry, chosen so that one ball radius further in lies inside the
        /// outline.
        /// </summary>
        public int closestStartPoint;
        /// <summary>
        /// Edge index nearest the point where a ray from the entry leaves the outline; passed to
        /// Slice along with closestStartPoint.
        /// </summary>
        public int closestEndPoint;
        public Vector3 velocity;
        private Vector3 tv;
        private Vector3 distanceToDrop;
        /// <summary>
        /// Squared spacing of trail marks: one mark for roughly every 2 units travelled.
        /// </summary>
        private float distancePerDropSq = 4;
        public bool enteredField;

        public FarmField farmField;
        private float angleOfTravel;

        private float frameTime;
        public bool stunned;
        public bool finished;

        /// <summary>
        /// Used to fail a ball that has not got inside the outline within 2 seconds of being added.
        /// </summary>
        private float timeSinceAdded;

        /// <summary>
        /// Offset from the ball centre to the contact side, added wherever the traveller tests or
        /// draws its position.
        /// </summary>
        private Vector3 entryOffset;


        private List<FieldOpenAnim> fieldOpenAnims;

        /// <summary>
        /// The sprite is instantiated once per pooled traveller and stays hidden until the ball is
        /// inside.
        /// </summary>
        public FieldTraveller(FarmField ff)
        {
            GameObject go = Instantiate(ff.ruffleResouceTraveler);
            this.sr = go.GetComponent<SpriteRenderer>();
            this.sr.enabled = false;
            this.farmField = ff;
            this.fieldOpenAnims = new List<FieldOpenAnim>();
        }
        /// <summary>
        /// The ball's stored position plus the entry offset, or zero once the ball has been
        /// released.
        /// </summary>
        public Vector3 positionWithOffset
        {
            get
            {
                if (bp != null)
                {
                    return bp.positionStore + entryOffset;
                }
                else
                {
                    return Vector3.zero;
                }
            }
        }

        /// <summary>
        /// Returns false, leaving the ball alone, unless a ray along the shot meets the outline and
        /// an edge point next to the entry has its inward step inside the outline. The ray starts
        /// one ball radius behind the contact point and reaches 10000 units ahead. On success the
        /// ball is hidden, put on a layer that ignores special items, held in its roll, and moves
        /// at 20 units per second.
        /// </summary>
        public bool AddBall(BallPerson _ballPerson , Vector3 _velocity, Vector3 _entryOffset)
        {
            this.velocity = _velocity;
            this.velocity.Normalize();

            this.entryOffset = _entryOffset;

            enteredField = false;
            finished = false;
            timeSinceAdded = 0;

                float outx = 0, outy = 0;
                Vector3 rayStart = _ballPerson.GetPosition() + this.entryOffset;
                bool success = RugsUtilities.getClosestPointOnVectorPolyFromRay(
                    ref this.farmField.edgePoly.positions,
                    rayStart.x - this.velocity.x * _ballPerson.ballRadius, //start
                    rayStart.z - this.velocity.z * _ballPerson.ballRadius, //start
                    rayStart.x + this.velocity.x * 10000,
                    rayStart.z + this.velocity.z * 10000,
                    ref outx, ref outy);

                // The second cast below does not change the result; the ball is refused either
                // way.
                if (success == false)//no point in entering
                {
                    success = RugsUtilities.getClosestPointOnVectorPolyFromRay(
                        ref this.farmField.edgePoly.positions,
                        _ballPerson.GetX() - this.velocity.x * _ballPerson.ballRadius, //start
                        _ballPerson.GetZ() - this.velocity.z * _ballPerson.ballRadius, //start
                        _ballPerson.GetX() + this.velocity.x * 10000,
                        _ballPerson.GetZ() + this.velocity.z * 10000,
                        ref outx, ref outy);

                    return false;
                }
                else
                {
                    this.entryPosition = this.farmField.transform.InverseTransformPoint(rayStart);
                    closestStartPoint = RugsUtilities.getClosestPointIndexOnVectorPoly(ref this.farmField.edgePoly.positions, this.entryPosition.x, this.entryPosition.z);
                    
                    float startX = this.farmField.edgePoly.positions[closestStartPoint].x + this.velocity.x * _ballPerson.ballRadius;
                    float startZ = this.farmField.edgePoly.positions[closestStartPoint].z + this.velocity.z * _ballPerson.ballRadius;
                    // Tries the nearest index first, then the one before it, then the one after
                    // it: index 10 falls back to 9 and then 11. The guards keep each index within
                    // the array, and if none steps inside, the entry is refused.
                    if (RugsUtilities.IsPointInsidePoly2D(ref this.farmField.edgePoly.positions, startX, startZ) == false)
                    {
                        if(closestStartPoint > 0)
                        {
                            this.closestStartPoint--;
                            startX = this.farmField.edgePoly.positions[closestStartPoint].x + this.velocity.x * _ballPerson.ballRadius;
                            startZ = this.farmField.edgePoly.positions[closestStartPoint].z + this.velocity.z * _ballPerson.ballRadius;
                            if (RugsUtilities.IsPointInsidePoly2D(ref this.farmField.edgePoly.positions, startX, startZ) == false)
                            {
                                if (closestStartPoint < this.farmField.edgePoly.positions.Length - 2)
                                {
                                    this.closestStartPoint += 2;
                                    startX = this.farmField.edgePoly.positions[closestStartPoint].x + this.velocity.x * _ballPerson.ballRadius;
                                    startZ = this.farmField.edgePoly.positions[closestStartPoint].z + this.velocity.z * _ballPerson.ballRadius;
                                    if (RugsUtilities.IsPointInsidePoly2D(ref this.farmField.edgePoly.positions, startX, startZ) == false)
                                    {
                                        return false;
                                    }
                                }
                                else
                                {
                                    return false;
                                }
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }

                    // Casts from the inside start point along the shot to find where the ball will
                    // exit, and the nearest edge index to that hit becomes the end of the cut.
                    RugsUtilities.getClosestPointOnVectorPolyFromRay(
                    ref this.farmField.edgePoly.positions,
                    startX, //start
                    startZ, //start
                    startX + (this.velocity.x * 10000), 
                    startZ + (this.velocity.z * 10000),
                    ref outx, ref outy);
                    closestEndPoint = RugsUtilities.getClosestPointIndexOnVectorPoly(ref farmField.edgePoly.positions, outx, outy);

                    bp = _ballPerson;
                    this.bp.MoveToLayer(KEY.LAYER_BALL_IGNORE_SPECIAL_ITEM);
                    this.bp.playAnimation("Hide");
                    this.bp.HoldRoll = true;

                    velocity *= 20;

                    ParticleSystem.EmitParams emitParams;
                    emitParams = new ParticleSystem.EmitParams();
                    Vector3 emitFrom = bp.GetPosition();
                    emitFrom.y = this.farmField.topPoly.transform.position.y;
                    emitFrom.z++;
                    emitParams.position = emitFrom;
                    farmField.myParticleSystem.Emit(emitParams, 100);

                    this.stunned = false;
                    this.angleOfTravel = RugsUtilities.getAngleXZ(this.velocity);
                    this.distanceToDrop = Vector3.zero;
                    _ballPerson.HideShadow();
                    return true;
                }
        }

        /// <summary>
        /// Sets the ball's velocity every step, so physics cannot steer it. The contact point is
        /// tested against the outline in field-local space. Outside-then-inside marks the entry,
        /// and staying outside past 2 s fails the ball. Inside-then-outside ends the crossing.
        /// </summary>
        public void Update()
        {
            if (finished == true)
                return;

            timeSinceAdded += Time.deltaTime;
            bp.rb.velocity = velocity;

            bp.UpdatePositionStore();

            this.tv = bp.positionStore + entryOffset; //need to check a little further down
            this.tv = this.farmField.transform.InverseTransformPoint(this.tv);
            if (!enteredField)
            {
                if (RugsUtilities.IsPointInsidePoly2D(ref this.farmField.edgePoly.positions, this.tv.x, this.tv.z) == true)
                {
                    this.enteredField = true;
                    this.sr.enabled = true;
                }
                else if(timeSinceAdded > 2)
                {
                    Fail(true);
                    return;
                }
            }
            else
            {
                // Re-plays Hide if something else changed the ball's animation mid-crossing.
                if (this.bp.currentAnimatorClipHashName != KEY.Hide)
                {
                    this.bp.playAnimation(KEY.Hide);
                }

                if (RugsUtilities.IsPointInsidePoly2D(ref this.farmField.edgePoly.positions, this.tv.x, this.tv.z) == false)
                {
                    this.enteredField = true;
                    End();
                    return;
                }
                else
                {
                    // Accumulates distance travelled. At 20 units per second and a 0.02 s fixed
                    // step, each step adds 0.4 units, so a mark drops about every sixth step.
                    distanceToDrop += velocity *  Time.deltaTime;
                    if(distanceToDrop.sqrMagnitude > distancePerDropSq)
                    {
                        distanceToDrop = Vector3.zero;
                       
                        fieldOpenAnims.Add(farmField.DropNewFieldOpen(bp.positionStore + entryOffset, angleOfTravel));
                    }
                }
            }

            this.tv = bp.positionStore + entryOffset;
            // The sprite sits 0.1 above the crop surface at the contact point.
            this.tv.y = this.farmField.topPoly.transform.position.y + 0.1f;
            this.sr.gameObject.transform.position = tv;

            this.frameTime -= Time.deltaTime;
            // Re-randomises the sprite and its flips 30 times per second; adding rather than
            // resetting keeps the rate steady.
            if (this.frameTime <= 0)
            {
                this.frameTime += 1f / 30f;
                this.sr.sprite = farmField.ruffleSprites[UnityEngine.Random.Range(0, farmField.ruffleSprites.Length)];
                this.sr.flipX = UnityEngine.Random.value > 0.5f;
                this.sr.flipY = UnityEngine.Random.value > 0.5f;
            }

        }

        /// <summary>
        /// Completes a successful crossing. The cut must run first, because it needs the start and
        /// end indices and the ball's colour. Handler exceptions are swallowed so the cleanup below
        /// still runs. The ball is then shifted by the entry offset, released onto the normal layer
        /// and put on the re-entry list. Every other unfinished traveller is then failed as not
        /// caught.
        /// </summary>
        public void End()
        {
            bp.PlaySound("LONGCROPS_WHITEBALL_EXIT_CROPS");
            bp.ShowShadow();
            // The cut is tinted with the player's colour, or with the colour of the player who
            // affected a non-player ball, and white otherwise.
            Color ballColor = Color.white;
            if (bp.playerControlled == true)
            {
                ballColor = bp.GetBallColour();
            }
            else if (bp.affectedByPlayerObject != null)
            {
                ballColor = bp.affectedByPlayerObject.GetBallColour();
            }
            int explode = this.farmField.Slice(closestStartPoint, closestEndPoint, ballColor);

            if (farmField.OnFieldSlicedDelegate != null)
            {
                try
                {
                    farmField.OnFieldSlicedDelegate(bp, explode);
                }
                catch { }
            }
            
            bp.transform.position += entryOffset;

            this.finished = true;
            this.bp.playAnimation("Roll");
            this.bp.HoldRoll = false;
            this.sr.enabled = false;

            this.ClearPath(true);
            this.farmField.ignoreCollisionsFromTheseBalls.Add(bp);
            this.bp.MoveToLayer(KEY.LAYER_BALL);
            this.bp = null;

            for (int i = 0; i < this.farmField.fieldTravellers.Count; i++)
            {
                FieldTraveller ft = this.farmField.fieldTravellers[i];
                if (ft == this || ft.finished)
                {
                    continue;
                }
                else
                {
                    ft.bp.PlaySound("LONGCROPS_CROPCRITTER_ATTACK");
                    ft.Fail(true);
                }
            }

            this.timeSinceAdded = 0;
        }

        /// <summary>
        /// Sends every trail mark back toward frame -1, where it hides and returns to the pool.
        /// quickClear jumps marks to frame 1, so they hide after two ticks (about 0.4 s) instead of
        /// rewinding from their last frame.
        /// </summary>
        void ClearPath(bool quickClear = false)
        {
            for (int i = 0; i < fieldOpenAnims.Count; i++)
            {
                fieldOpenAnims[i].SetTarget(-1);
                if (quickClear == true)
                {
                    fieldOpenAnims[i].frame = 1;
                }
            }
            fieldOpenAnims.Clear();
        }

        /// <summary>
        /// Throws the ball out of the field and releases the traveller. The jump target lies 10
        /// units beyond the nearest edge point, heading outward from inside or away from the field
        /// from outside: a ball 5 units inside lands 15 units from where it was. A caught ball
        /// waits 1 s and looks scared; an uncaught one jumps after 0.1 s.
        /// </summary>
        public void Fail(bool notCaught = false)
        {
            timeSinceAdded = 0;
            finished = true;
            bp.ShowShadow();

            float outx = 0, outy = 0;
            int closestPoint = RugsUtilities.getClosestPointIndexOnVectorPoly(ref farmField.edgePoly.positions, bp.GetX(),bp.GetZ(), ref outx, ref outy);
            tv = farmField.edgePoly.positions[closestPoint];

            if (RugsUtilities.IsPointInsidePoly2D(ref farmField.edgePoly.positions, bp.GetX(), bp.GetZ()))
            {
                tv -= bp.GetPosition();
            }
            else
            {
                tv = bp.GetPosition() - tv;
            }
            tv.y = 0;
            tv += tv.normalized * 10;
            tv += bp.GetPosition();

            tv.y = farmField.transform.position.y;
            // Pending ball actions are cleared so the jump sequence below runs alone.
            bp.ballActions.Clear();
            
            if (notCaught == false)
            {
                     bp.ballActions.Wait(1).JumpTo(bp, tv, 2).PlayFaceAnimation(KEY.Scared);
            }
            else
            {
                        bp.ballActions.Wait(0.1f).JumpTo(bp, tv, 2);
            }

            // The coroutine runs on the ball and takes it as a parameter, so clearing bp below
            // does not affect it.
            bp.StartCoroutine(PlayBallHurtSequence(bp, notCaught));


            ParticleSystem.EmitParams emitParams;
            emitParams = new ParticleSystem.EmitParams();
            Vector3 emitFrom = bp.GetPosition();
            emitFrom.y += 12;
            emitParams.position = emitFrom;
            this.farmField.myParticleSystem.Emit(emitParams, 18);

            this.ClearPath(false);

            this.farmField.ignoreCollisionsFromTheseBalls.Add(bp);
            this.bp = null;
            this.sr.enabled = false;
        }

        /// <summary>
        /// For a caught ball, costs a player a life and then zeroes its velocity at the start and
        /// after each of three 0.25 s waits, holding it still for about 0.75 s. Both paths then
        /// restore the normal layer, rolling and a sad face, emit a burst, and show a callout for a
        /// caught player.
        /// </summary>
        IEnumerator PlayBallHurtSequence(BallPerson _bp, bool notCaught = false )
        {
            _bp.rb.velocity = Vector3.zero;
            if (_bp.playerControlled == true && notCaught == false)
            {         
                LevelMode.instance.TakeLife(_bp.whiteBallController);
            }
            float delay = 0.25f;
            if (notCaught == false)
            {
                _bp.rb.velocity = Vector3.zero;
                delay = 0.25f;
                while (delay > 0)
                {
                    yield return null;
                    delay -= Time.deltaTime;
                }
                _bp.rb.velocity = Vector3.zero;
                delay = 0.25f;
                while (delay > 0)
                {
                    yield return null;
                    delay -= Time.deltaTime;
                }
                _bp.rb.velocity = Vector3.zero;
                delay = 0.25f;
                while (delay > 0)
                {
                    yield return null;
                    delay -= Time.deltaTime;
                }
                _bp.rb.velocity = Vector3.zero;
            }
            _bp.MoveToLayer(KEY.LAYER_BALL);
            _bp.playAnimation("Roll");
            _bp.playFaceAnimation(KEY.Sad);
            _bp.HoldRoll = false;

                ParticleSystem.EmitParams emitParams;
                emitParams = default(ParticleSystem.EmitParams);
                Vector3 emitFrom = _bp.GetPosition();
                emitFrom.y = farmField.topPoly.transform.position.y;
                emitFrom.z++;
                emitParams.position = emitFrom;
                farmField.myParticleSystem.Emit(emitParams, 100);
       
            if (_bp.playerControlled == true && notCaught == false)
            {
                CalloutController.CreateNewCallOut(_bp.GetPosition(), _bp.GetBallColour(), CalloutController.CallOutType.count);
            }
        }

        /// <summary>
        /// Halves the traveller's speed; called when a beast first targets it.
        /// </summary>
        public void Stun()
        {
            this.velocity *= 0.5f;
            this.stunned = true;
        }
        

        /// <summary>
        /// Tests whether a beast's step from start to end crosses the segment from the entry point
        /// to the traveller's current contact point, which is the path travelled so far.
        /// </summary>
        public bool doesBeastCrossLine(Vector3 start, Vector3 end)
        {
            float tx = 0, angleOfT = 0, distOfT = 0;
            this.tv = bp.positionStore + entryOffset;
            return RugsUtilities.get_line_intersection(start.x, start.z, end.x, end.z,
                this.entryPosition.x, this.entryPosition.z,
                this.tv.x, this.tv.z,
                ref tx, ref angleOfT, ref distOfT);
        }
    }



    /// <summary>
    /// A ball with the field-beast behaviour, hidden and frozen while a sprite moves for it under
    /// the crops. It wanders and steers away from the edge. When its step crosses a traveller's
    /// path, it chases that traveller, bites it within 6 units and rests for 1.75 s. It ends when
    /// it leaves the outline or the field completes.
    /// </summary>
    public class FieldBeast
    {
        public BallPerson bp;
        public BallBehaviourFieldBeast behaviour;
        public SpriteRenderer sr;
        public Vector3 velocity;
        public Vector3 position;
        public Animator anim;
        private Vector3 tv;

        public bool enteredField;

        public FarmField farmField;

        private FieldTraveller targettedTraveler;
        private float frameTime;

        /// <summary>
        /// Wandering speed. Update clamps the velocity's squared length at 400, which equals this
        /// 20 squared.
        /// </summary>
        public float maxSpeed = 20;
        /// <summary>
        /// Chase speed; currentAttackSpeed eases toward it each step at a rate of ten times the
        /// frame time.
        /// </summary>
        private float targetAttackSpeed = 35;
        private float currentAttackSpeed;

        /// <summary>
        /// Pause after a bite during which the beast neither moves nor looks for travellers.
        /// </summary>
        private float holdForSeconds;
        public bool finished;

        /// <summary>
        /// Starts moving in a random direction at maxSpeed: the x and z components are drawn from
        /// -20..20, then normalised and scaled to 20. The ball is moved to a layer balls ignore.
        /// </summary>
        public FieldBeast(FarmField ff, Vector3 _position, BallPerson _bp)
        {
            this.farmField = ff;
            this.velocity = Vector3.left * UnityEngine.Random.Range(-20f, 20f) + Vector3.forward * UnityEngine.Random.Range(-20f, 20f);
            this.velocity.Normalize();
            this.velocity *= this.maxSpeed;

            this.position = _position;

            GameObject go = Instantiate(ff.ruffleResouce);
            this.sr = go.GetComponent<SpriteRenderer>();
            this.sr.enabled = false;

            this.anim = go.GetComponent<Animator>();

            this.AddBeast(_bp, null);
            bp.MoveToLayer(KEY.LAYER_IGNORE_BALL);
        }

        /// <summary>
        /// Claims the ball: it is hidden from aiming, its shadow is removed and it is frozen in the
        /// Hide animation. A missing behaviour is looked up on the ball, and a found one is
        /// registered with this field.
        /// </summary>
        public void AddBeast(BallPerson _bp, BallBehaviourFieldBeast _behaviour)
        {
            this.bp = _bp;
            this.bp.ignoreWhenAiming = true;
            this.bp.HideShadow();

            this.holdForSeconds = 0;

            if (_behaviour == null)
            {
                _behaviour = (BallBehaviourFieldBeast)bp.GetBehaviourByType(typeof(BallBehaviourFieldBeast));
            }
            
            if(_behaviour != null)
            {
                this.behaviour = _behaviour;
                _behaviour.AddToFarmField(this.farmField);
            }

            // A ball outside the outline is moved 10 units past the nearest edge point, heading
            // inward: one 4 units outside ends 10 units inside, and its velocity points inward at
            // maxSpeed.
            if(RugsUtilities.IsPointInsidePoly2D(ref farmField.edgePoly.positions, bp.GetX(), bp.GetZ()) == false)
            {
                ParticleSystem.EmitParams emitParams;
                emitParams = new ParticleSystem.EmitParams();
                Vector3 emitFrom = bp.GetPosition();
                emitFrom.y += 2;
                emitParams.position = emitFrom;
                farmField.myParticleSystem.Emit(emitParams, 18);

                this.tv = this.farmField.GetClosestPoint(bp.GetPosition());
                this.tv -= bp.GetPosition();
                this.tv += this.tv.normalized * 10;
                this.velocity = tv.normalized * this.maxSpeed;
                this.bp.rb.position = this.position = this.tv + bp.GetPosition();
            }

            if (this.anim != null)
            {
                // Player-controlled beasts play the tailless state; others play the tail intro.
                if (bp.playerControlled == true)
                {
                    this.anim.Play("NoTail");
                }
                else
                {
                    this.anim.Play("TailIntro");
                }

                this.bp.PlaySound("LONGCROPS_CROPCRITTER_ENTER_CROPS");
                Rugs.SFXController.Play("LONGCROPS_CROPCRITTER_MOVE_LOOP", bp.audioManager.audioLowRange, -1, -1, true);
            }

            this.bp.playAnimation("Hide");
            this.bp.freeze = true;

            finished = false;
        }

        /// <summary>
        /// Runs every fixed step until finished. It wanders, chases or waits, then moves the sprite
        /// and ball to the beast's position just above the crops. It ends the beast if the field
        /// has completed or the beast has left the outline.
        /// </summary>
        public void Update()
        {
            if (finished == true)
                return;

            this.sr.enabled = true;

            this.tv = this.farmField.transform.InverseTransformPoint(this.position);

            bp.playAnimation("Hide");

            if (this.targettedTraveler == null)
            {
                if (this.holdForSeconds <= 0)
                {
                    float x = 0, z = 0;
                    PridedexUtils.getClosestPointOnVectorPoly(ref farmField.edgePoly.positions, position.x, position.z, ref x, ref z);

                    this.tv.x = x;
                    this.tv.z = z;
                    this.tv -= this.position;
                    this.tv.y = 0;

                    // Within 15 units of the edge, velocity is pushed away from the nearest edge
                    // point with strength 1 - distance/15. At 6 units this is 0.6 per step, and
                    // the speed is then clamped back to 20.
                    float maxDist = 15;
                    if (this.tv.sqrMagnitude < maxDist * maxDist)
                    {
                        float dist = 1 - this.tv.magnitude / maxDist;
                        this.tv.Normalize();
                        velocity -= this.tv * dist;
                        
                        if (velocity.sqrMagnitude > 400)
                        {
                            velocity.Normalize();
                            velocity *= 20;
                        }
                    }

                    this.tv = position;
                    this.position += this.velocity * Time.deltaTime;

                    // The first unfinished traveller whose travelled path this step crosses
                    // becomes the target and is slowed; the loop stops there.
                    for (int i = 0; i < this.farmField.fieldTravellers.Count; i++)
                    {
                        FieldTraveller f = farmField.fieldTravellers[i];
                        if (f.finished == true)
                            continue;

                        if (f.doesBeastCrossLine(this.tv, this.position) == true)
                        {
                            this.anim.SetBool("Alerted", true);
                            this.targettedTraveler = f;
                            f.Stun();
                            bp.PlaySound("LONGCROPS_CROPCRITTER_ALERT");
                            break;
                        }
                    }
                }
                else
                {
                    this.holdForSeconds -= Time.deltaTime;
                }
            }
            else
            {
                // A target that finished elsewhere is dropped, and the beast goes back to
                // wandering on the next step.
                if(this.targettedTraveler.finished == true)
                {
                    this.anim.SetBool("Alerted", false);
                    this.targettedTraveler = null;
                    return;
                }

                this.tv = targettedTraveler.positionWithOffset - this.farmField.transform.InverseTransformPoint(this.position);
                this.tv.y = 0;
                float dist = this.tv.sqrMagnitude;
                // Within 6 units (36 squared), the beast bites: the traveller fails as caught, the
                // beast rests 1.75 s and jumps onto the traveller's position.
                if (dist < 6 * 6)
                {
                    targettedTraveler.bp.PlaySound("LONGCROPS_CROPCRITTER_ATTACK");
                    this.anim.SetTrigger("Bite");
                    this.anim.SetBool("Alerted", false);
                    this.targettedTraveler.Fail();
                    this.targettedTraveler = null;
                    this.holdForSeconds = 1.75f;
                    this.position += tv;
                }
                else
                {
                    this.tv.Normalize();
                    currentAttackSpeed = Mathf.Lerp(currentAttackSpeed, this.targetAttackSpeed, Time.deltaTime * 10);
                    this.tv *= currentAttackSpeed * Time.deltaTime;
                    this.position += this.tv;
                }

            }

            this.tv = position;
            this.tv = farmField.transform.InverseTransformPoint(tv);
            this.position.y = farmField.topPoly.transform.position.y + 0.1f;
            this.sr.gameObject.transform.position = position;

            this.bp.rb.transform.position = this.position;
           
            this.frameTime -= Time.deltaTime;
            if (this.frameTime <= 0)
            {
                this.frameTime += 1f / 30f;

                this.sr.sprite = farmField.ruffleSprites[UnityEngine.Random.Range(0, farmField.ruffleSprites.Length)];
                this.sr.flipX = UnityEngine.Random.value > 0.5f;
                this.sr.flipY = UnityEngine.Random.value > 0.5f;
            }

            // Leaving the outline ends the beast without a jump, while field completion ends it
            // with one. Either way it moves from the active list to the inactive one.
            bool ended = RugsUtilities.IsPointInsidePoly2D(ref farmField.edgePoly.positions, position.x, position.z) == false;
            if (farmField.completed || ended)
            {
                End(farmField.completed);
                this.farmField.fieldBeastsInactive.Add(this);
                this.farmField.fieldBeasts.Remove(this);
            }
        }

        /// <summary>
        /// Releases the ball: it gets its shadow, normal layer, rolling animation and aim
        /// visibility back, unfreezes, and joins the re-entry list. The ball is used for every step
        /// before bp is cleared at the end.
        /// </summary>
        public void End(bool jumpOut)
        {
            bp.ShowShadow();
            this.finished = true;
            this.sr.enabled = false;
            this.farmField.ignoreCollisionsFromTheseBalls.Add(bp);
            this.bp.MoveToLayer(KEY.LAYER_BALL);
            this.bp.rb.transform.position = this.position;
            if (this.anim != null)
            {
                this.anim.Play("NoTail");//set back to tailless
            }
            this.bp.playAnimation("Roll");
            this.bp.freeze = false;
            this.finished = true;
            if (jumpOut == true)
            {
                JumpOut();
            }

            if (behaviour != null)
            {
                behaviour.RemoveFromFarmField();
            }
            Rugs.SFXController.Play("LONGCROPS_CROPCRITTER_EXIT_CROPS", bp.audioManager.audioLowRange);
            this.bp.ignoreWhenAiming = false;
            this.bp = null;
        }

        /// <summary>
        /// Launches the ball toward a point 10 units beyond the nearest edge point.
        /// GetForceNeededToArriveAtTarget is given 2 and gravity's y and writes the launch velocity
        /// back into tv, which becomes the rigidbody velocity. Collision control stays off until
        /// the ball lands.
        /// </summary>
        void JumpOut()
        {
            bp.ShowShadow();
            bp.HoldRoll = false;
            float outx = 0, outzz = 0;
            RugsUtilities.getClosestPointIndexOnVectorPoly(ref farmField.edgePoly.positions, bp.GetX(), bp.GetZ(),ref outx, ref outzz);
            tv.x = outx;
            tv.z = outzz;
            tv -= bp.GetPosition();
            tv.y = 0;
            tv += tv.normalized * 10;
            tv.y = farmField.transform.position.y;

            RugsUtilities.GetForceNeededToArriveAtTarget(ref tv, 2, tv, Physics.gravity.y);
            bp.rb.velocity = tv;
            bp.DisableCollisionControlUntilLand();
            bp.ignoreWhenAiming = false;

            ParticleSystem.EmitParams emitParams;
            emitParams = new ParticleSystem.EmitParams();
            Vector3 emitFrom = bp.GetPosition();
            emitFrom.y += 12;
            emitParams.position = emitFrom;
            farmField.myParticleSystem.Emit(emitParams, 42);
        }
    }
    /// <summary>
    /// A pooled trail mark. Frame -1 means hidden, Setup plays it forward to the last sprite, and
    /// SetTarget(-1) plays it back until it hides. Each FarmField tick moves it one frame toward
    /// its target.
    /// </summary>
    public class FieldOpenAnim
    {
        private int wait = 4;
        public int frame;
        private int targetFrame = 3;
        public SpriteRenderer sr;
        public static Sprite[] openLineSprites;
        private GameObject go;

        /// <summary>
        /// The sprite lives on a child of the top poly, rotated -90 degrees about x so it lies
        /// flat, and takes the top poly's colour.
        /// </summary>
        public FieldOpenAnim(Transform parent, Color color)
        {
            go = new GameObject();
            go.transform.SetParent(parent);
            this.sr = go.AddComponent<SpriteRenderer>();
            this.sr.transform.localEulerAngles = Vector3.left * 90;
            this.sr.enabled = false;
            this.sr.color = color;
            this.frame = -1;
        }

        public void SetTarget(int _targetFrame)
        {
            targetFrame = _targetFrame;
        }

        /// <summary>
        /// Steps one frame toward targetFrame per call. The frame stays between -1 and the last
        /// sprite index, because targetFrame is only ever set to one of those two values.
        /// </summary>
        public void Update()
        {
            if (wait > 0)
            {
                wait--;
            }

            if (frame < targetFrame)
            {
                frame++;
            }
            else if (frame > targetFrame)
            {
                frame--;
            }

            if (frame == -1)
            {
                sr.enabled = false;
            }
            else
            {
                sr.sprite = FarmField.FieldOpenAnim.openLineSprites[frame];

            }
        }

        /// <summary>
        /// Places the mark at a fixed local height of 0.1 under the top poly, turned by direction
        /// about the vertical axis, and plays it from frame 0 up to the last sprite.
        /// </summary>
        public void Setup(Vector3 position, float direction)
        {
            position.y = 0.1f;
            this.go.transform.localPosition = position;
            this.sr.transform.localEulerAngles = Vector3.left * 90 + Vector3.up * direction;
            this.sr.sprite = FarmField.FieldOpenAnim.openLineSprites[0];
            this.frame = 0;
            this.targetFrame = FarmField.FieldOpenAnim.openLineSprites.Length - 1;
            sr.enabled = true;
            this.wait = 8;
        }
    }
}

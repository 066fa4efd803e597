/*
 * Builds and keeps up a flat triangulated table surface from an outline polygon, with circular
 * pockets cut into it that can grow, shrink, close and be removed while the game runs. Each hole
 * keeps its size, its position and a per-direction distance to the outline. Any change marks the
 * hole dirty, and RegenerateMesh (called from Start, RegenerateAll and every second FixedUpdate)
 * rebuilds the mesh only when the table or a hole is dirty. Holes are stamped as 30-point circles
 * clipped to those edge distances and passed, with an optional cut-out outline and optional
 * interior grid points, to the triangulator. The result then gets UVs and corner-blended vertex
 * colours, and each hole also owns a marker object with a trigger capsule and shading that follow
 * its size.
 */
using UnityEngine;
using System.Collections.Generic;
using Rugs;
using System;
using Random = UnityEngine.Random;

[ExecuteInEditMode]
[RequireComponent(typeof(TableManager))]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshCollider))]
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(TableManager))]

public class TablePoly : MonoBehaviour {
    /// <summary>
    /// The four corner colours are blended bilinearly across the outline's XZ extent into vertex
    /// colours when isColorOnly is set; see GenerateUVsFromMesh.
    /// </summary>
    public Color32 colourTL;
    public Color32 colourTR;
    public Color32 colourBL;
    public Color32 colourBR;

    /// <summary>
    /// When set, GenerateSteinerMesh fills steinerPoints with a grid of interior points on each
    /// rebuild, so the triangulation gets inner vertices and not only outline and hole vertices.
    /// </summary>
    public bool automaticallyAddSteinerPointGrid;
    /// <summary>
    /// Prefab cloned for a hole's shading when the hole has no shading object of its own.
    /// </summary>
    public GameObject holeShader;
    [HideInInspector]
    public Vector3[] averageHole;
    [HideInInspector]
    public Vector3[] tempHoleStamp;
    [HideInInspector]
    public Vector2[] UVS;
    /// <summary>
    /// Cached vertex colour array, reallocated only when the mesh vertex count changes.
    /// </summary>
    private Color32[] colors;
    public int steinerPointCount;


    /// <summary>
    /// One point array per hole, plus a last slot for cutOutPositions when present, handed to the
    /// triangulator as poly.holes.
    /// </summary>
    private Vector3[][] tempHolePositions;


    #region TableHole
    [System.Serializable]
    public class TableHole {
        /// <summary>
        /// Record of one ball that went into this hole, keyed by the ball's save index in uniqueId.
        /// </summary>
        public class PotLog
        {
            public BallPerson.BallPersonType ballPersonType;
            public int uniqueId;
            public BallBehaviour.BehaviourNames[] addonBehaviours;
        }

        /// <summary>
        /// Pot records in the order the balls went in; GetTopPotLogData returns the newest.
        /// </summary>
        List<PotLog> potLog;
        public string AUDIO_TRIGGER_GOOD = string.Empty;
        public string AUDIO_TRIGGER_BAD = string.Empty;

        private bool _blackBallIsInside;
        /// <summary>
        /// Setting this, to either true or false, also cancels any pending close-after-colour and
        /// any timed auto-close.
        /// </summary>
        public bool blackballIsInside
        {
            get
			{
                return _blackBallIsInside;
			}
            set
			{
                _blackBallIsInside = value;
                closeAfterColourBallPotted = false;
                // -1 means no timed close, because Update only counts down positive values.
                autoCloseInThisManySeconds = -1;
			}
        }

        /// <summary>
        /// When set, potting a ball that is not White, Black or Survivor starts a one-second
        /// auto-close countdown.
        /// </summary>
        public bool closeAfterColourBallPotted;
        /// <summary>
        /// Scales how fast the auto-close countdown runs: at 2, a countdown of 1 elapses in about
        /// half a second.
        /// </summary>
        private float closeSpeed = 2;
        /// <summary>
        /// Fraction of the remaining size gap closed per second of frame time when easing toward
        /// targetSize.
        /// </summary>
        private float openSpeed = 4;
        [HideInInspector]
        public float autoCloseInThisManySeconds = -1;

        private float _currentSize = 1;
        /// <summary>
        /// Setting a new value clamps it to at least 0.0001 so the stamped circle never collapses,
        /// marks the hole dirty and moves the marker, collider and shading.
        /// </summary>
        public float currentSize
        {
            get
            {
                return _currentSize;
            }
            set
            {
				if (_currentSize != value)
				{
                    isDirty = true;
                    _currentSize = Mathf.Max(0.0001f, value);
                    UpdateMarkerPositions();
				}
            }
        }
        [HideInInspector]
        public float targetSize = 1;
        /// <summary>
        /// True when at least one edge ray hit the outline; only then is the marker shifted by
        /// markerOffset.
        /// </summary>
        private bool canHitEdge;
        [HideInInspector]
		public float[] pointDistancesToEdge = new float[30];//align with the stamped hole points
        [HideInInspector]
        public bool isDirty;

        [HideInInspector]
        public TablePoly table;
        [SerializeField]
        private Vector3 _position;
        /// <summary>
        /// Local-space centre of the hole. The setter recomputes edge distances before moving the
        /// marker, because the marker offset comes out of that computation.
        /// </summary>
        public Vector3 position
		{
            get
			{
                return _position;
			}
            set
			{
				if (_position != value)
				{
                    _position = value;
                    isDirty = true;
                    updateDistancesToOutsidePoly();
                    UpdateMarkerPositions();
				}
            }
		}

        /// <summary>
        /// Returned as is, without the table transform, by
        /// GetGlobalPositionUseAlternativeIfAvailable when useAlternativePosition is set.
        /// </summary>
        public Vector3 alternativePositon = Vector3.zero;
        public bool useAlternativePosition = false;

        const float MIN_HOLE_SIZE = 0.1f;
        const float MAX_HOLE_SIZE = 15;
        [SerializeField]
        [Range(MIN_HOLE_SIZE, MAX_HOLE_SIZE)]
        private float _originalSize = 1;
        /// <summary>
        /// A changed value is clamped to 0.1..15. The setter also resets currentSize and
        /// targetSize, so the hole snaps to the new size instead of animating.
        /// </summary>
        public float originalSize
        {
            get
            {
                return _originalSize;
            }
            set
            {
                if (_originalSize != value)
                {
                    isDirty = true;
                    value = Mathf.Clamp(value, MIN_HOLE_SIZE, MAX_HOLE_SIZE);
                }
                this.currentSize = value;
                targetSize = _originalSize = value;
            }
        }

        public GameObject holeMarker;
        public GameObject holeShading;
        /// <summary>
        /// AddHole sets these, and defaults the direction range to 0..360 when none is given.
        /// </summary>
        public DirectionRange EjectDirection;
        public float EjectDistance = 25f;
        public float EjectDuration = 2f;
        private Vector3 markerOffset;
        public bool ignoreInSearches;
        public CapsuleCollider collider;
        /// <summary>
        /// While true, Update shrinks the hole in steps until it is removed.
        /// </summary>
        public bool closing;

        /// <summary>
        /// Frame time gathered while closing, so the size drops in discrete steps about every 0.1
        /// seconds.
        /// </summary>
        private float timeSinceLastHoleChange;
        public AudioSource audioSource;

        /// <summary>
        /// Leaves table unset, so no edge distances or marker are computed here; every edge cap
        /// starts at MAX_HOLE_SIZE, which means no clipping.
        /// </summary>
        public TableHole() {
            if (potLog == null)
                potLog = new List<PotLog>();

            pointDistancesToEdge = new float[HOLE_POINT_SIZE];
            for (int i = 0; i < HOLE_POINT_SIZE; i++)
            {
                pointDistancesToEdge[i] = MAX_HOLE_SIZE;
            }
            this.autoCloseInThisManySeconds = -1;
            this.closeAfterColourBallPotted = false;
        }


        /// <summary>
        /// Order matters here. table must be assigned before originalSize, whose setter can create
        /// the marker through table. The hole adds itself to table.holes at the end, so callers
        /// must not add it again.
        /// </summary>
        public TableHole(Vector3 _pos, float _size, TablePoly _table) {
            if (potLog == null)
                potLog = new List<PotLog>();

            this.table = _table;
            this.originalSize = _size;
            this.autoCloseInThisManySeconds = -1;
            this.closeAfterColourBallPotted = false;
            isDirty = true;
            table.holeCountChanged = true;
            pointDistancesToEdge = new float[HOLE_POINT_SIZE];
            for (int i = 0; i < HOLE_POINT_SIZE; i++)
            {               
                pointDistancesToEdge[i] = MAX_HOLE_SIZE;
            }
            position = _pos;
            table.holes.Add(this);
        }

        /// <summary>
        /// First runs the auto-close countdown, then either shrinks a closing hole or eases an open
        /// one toward targetSize.
        /// </summary>
        public void Update() {
            if (autoCloseInThisManySeconds > 0) {
                // Example: a countdown of 1 at closeSpeed 2 reaches zero after about 0.5 s, and
                // closing then starts.
                autoCloseInThisManySeconds -= Time.deltaTime * closeSpeed;
                if (autoCloseInThisManySeconds <= 0)
                    closing = true;
            }

            if (closing) {
                timeSinceLastHoleChange += Time.deltaTime;
                // MIN_HOLE_SIZE also serves as the step interval in seconds here. Example: after
                // 0.12 s the size drops by 0.72, so a size-1 hole goes to 0.28, then below zero
                // (clamped to 0.0001) and is removed on the second step.
                if (timeSinceLastHoleChange > MIN_HOLE_SIZE) {
                    currentSize -= timeSinceLastHoleChange * 6;
                    timeSinceLastHoleChange = 0;
                    if (currentSize < MIN_HOLE_SIZE) {
                        // RemoveMe takes the hole out of table.holes, so the method returns at
                        // once and nothing else touches the removed hole.
                        RemoveMe();
                        return;
                    }
                }
            }
            else
            {
                // Exponential ease: each frame closes deltaTime*openSpeed of the gap (about 6.7%
                // at 60 fps), then snaps to the target once within 0.01.
                if (Math.Abs(currentSize - targetSize) > 0.01f) {
                    currentSize += (targetSize - currentSize) * Time.deltaTime * openSpeed;
                    if (Math.Abs(currentSize - targetSize) <= 0.01f)
                        currentSize = targetSize;
                }
            }
        }

        /// <summary>
        /// Casts HOLE_POINT_SIZE rays outward from the centre along the averageHole directions,
        /// each MAX_HOLE_SIZE long, and stores 0.9 times each hit distance as that direction's
        /// radius cap. A hole near the outline is therefore flattened against the edge instead of
        /// crossing it, and the hits are also summed into markerOffset.
        /// </summary>
        public void updateDistancesToOutsidePoly() {
            float x = 0, y = 0;
            // Squared distance to the nearest outline point, used only to skip the ray casts when
            // the outline is farther away than MAX_HOLE_SIZE.
            float sqrDist = PridedexUtils.getClosestPointOnVectorPoly(ref table.positions, position.x, position.z, ref x, ref y);

            
            canHitEdge = false;

            markerOffset = Vector3.zero;
            Vector3 dirToHit = Vector3.zero;

            if (sqrDist <= MAX_HOLE_SIZE* MAX_HOLE_SIZE) {
                // Makes sure averageHole exists, since this can run from the constructor before
                // any hole has been stamped.
                table.SetupAverageHole();
                float outx = 0, outy = 0;
                for (int i = 0; i < HOLE_POINT_SIZE; i++) {
                    float hitDist = 0;
                    float sqrDistToHit = PridedexUtils.getClosestLineIntercectionVectorPoly(ref table.positions, position.x, position.z,
                    position.x + table.averageHole[i].x * MAX_HOLE_SIZE, position.z + table.averageHole[i].z * MAX_HOLE_SIZE,
                     ref outx, ref outy, 100000);

                    // A result of -1 is treated as no hit in that direction.
                    if (sqrDistToHit == -1) {
                        hitDist = MAX_HOLE_SIZE;
                    }
                    else {
                        canHitEdge = true;

                        // Example: a hit 10 units away returns 100, so the cap in that direction
                        // is 9, which keeps a 10% margin from the edge.
                        hitDist = Mathf.Sqrt(sqrDistToHit) * .9f;

                        // Per-hit offset on each axis is sign(d)*15 − d for the centre-minus-hit
                        // vector d, divided by 15. Example on x: an edge 5 units on the −x side
                        // gives d.x = 5, then 10/15 ≈ 0.67 toward +x, away from the edge; an edge
                        // 12 units away gives only 0.2.
                        dirToHit.x = position.x - outx;
                        dirToHit.z = position.z - outy;
                        dirToHit.x = Mathf.Sign(dirToHit.x) * MAX_HOLE_SIZE - dirToHit.x;
                        dirToHit.z = Mathf.Sign(dirToHit.z) * MAX_HOLE_SIZE - dirToHit.z;
                        dirToHit /= MAX_HOLE_SIZE;

                        markerOffset += dirToHit;
                    }

                    pointDistancesToEdge[i] = hitDist;

                }
                if (canHitEdge) {
                    // The divisor is the constant 15, whatever the number of hits;
                    // UpdateMarkerPositions then scales the offset by currentSize.
                    markerOffset /= MAX_HOLE_SIZE; //average the marker offset by point samples
                }

            }
            else //TablePoly has no edge
            for (int i = 0; i < HOLE_POINT_SIZE; i++) {
                    // Outline out of reach: every direction is left uncapped, and canHitEdge and
                    // markerOffset keep the values reset above.
                    pointDistancesToEdge[i] = MAX_HOLE_SIZE;
                }
        }

        /// <summary>
        /// Creates the marker on first use, then sizes the trigger capsule to 98% of the hole
        /// radius, shifts the marker by markerOffset scaled by size, and re-centres the capsule so
        /// it stays under the hole centre despite that shift.
        /// </summary>
        public void UpdateMarkerPositions() {
            CreateColliderAndMarker();
            this.collider.radius = this.currentSize * .98f;

            if (canHitEdge) {
                Vector3 pos = position + markerOffset * currentSize;

                holeMarker.transform.localPosition = pos;

            } else {
                holeMarker.transform.localPosition = position;
            }
            // position minus the marker's local position cancels the marker shift. Example at size
            // 1: radius 0.98, drop 65 − 0.49 = 64.51, so the 130-tall capsule's top ends 0.49
            // above the marker level and the rest hangs below the surface.
            this.collider.center = position - holeMarker.transform.localPosition + Vector3.down * ((collider.height / 2) - (collider.radius / 2));

            // Shading scales at 0.54 per unit of size and is lifted 0.1 units above the surface in
            // world space.
            holeShading.transform.localScale = Vector3.one * this.currentSize * .54f;
            holeShading.transform.position = table.transform.TransformPoint(position) + Vector3.up * MIN_HOLE_SIZE;
        }

        /// <summary>
        /// World-space hole centre; the marker position is not used because it may be shifted away
        /// from the outline.
        /// </summary>
        public Vector3 GetGlobalPosition() {
            return table.transform.TransformPoint(this.position);
        }
        public Vector3 GetGlobalPositionUseAlternativeIfAvailable()
        {
            if (useAlternativePosition)
                return alternativePositon;
            else
                return table.transform.TransformPoint(this.position);
        }


        /// <summary>
        /// Rebuilds runtime size and edge data from the serialized fields and cancels any timed
        /// close.
        /// </summary>
        public void Start() {
            currentSize = targetSize = originalSize;
            autoCloseInThisManySeconds = -1;
            updateDistancesToOutsidePoly();
            UpdateMarkerPositions();
            if (potLog == null)
                potLog = new List<PotLog>();
        }
        /// <summary>
        /// Applies the close rules for the potted ball's type in turn, then pushes a pot record.
        /// </summary>
        public void NotifyBallPottedInMe(BallPerson ballPerson) {
            if (this.closeAfterColourBallPotted) {
                // Only colour balls start the one-second countdown, which Update runs at
                // closeSpeed.
                if (ballPerson.ballPersonType != BallPerson.BallPersonType.White && ballPerson.ballPersonType != BallPerson.BallPersonType.Black 
                    && ballPerson.ballPersonType != BallPerson.BallPersonType.Survivor) {
                    this.autoCloseInThisManySeconds = 1f;
                }
            }

            // Applies only when a countdown has been set (any value other than -1); a countdown at
            // or below zero means closing has already begun.
            if (ballPerson.ballPersonType == BallPerson.BallPersonType.White && this.autoCloseInThisManySeconds != -1f) {
                if (this.closing || this.autoCloseInThisManySeconds < 2f) {
                    this.closing = false;//come out of the closing mode..
                    this.autoCloseInThisManySeconds = 3f;//set a max time for the white to stay in the hole
                }
            }


            // Cancels the timed close and the active close, but leaves closeAfterColourBallPotted
            // set, so a later colour pot can restart the countdown.
            if(ballPerson.ballPersonType == BallPerson.BallPersonType.Black && LevelController.instance.BlackBallActive)
			{
                autoCloseInThisManySeconds = -1;
                this.closing = false;
			}

            // This local shadows the list field, which is reached through this.potLog below.
            PotLog potLog = new PotLog();
            potLog.addonBehaviours = ballPerson.addonBallBehaviours;
            potLog.ballPersonType = ballPerson.ballPersonType;
            potLog.uniqueId = ballPerson.saveIndex;
            this.potLog.Add(potLog);
        }
        /// <summary>
        /// Removes only the first record with a matching save index, and does nothing if none
        /// matches.
        /// </summary>
        public void removeFromPotLog(int saveIndex) {
            for (int i = 0; i < potLog.Count; i++) {
                if (potLog[i].uniqueId == saveIndex) {
                    potLog.RemoveAt(i);
                    return;
                }
            }
        }
        public bool potLogContains(int saveIndex) {
            for (int i = 0; i < potLog.Count; i++) {
                if (potLog[i].uniqueId == saveIndex) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Newest record, or null when nothing has been potted.
        /// </summary>
        public PotLog GetTopPotLogData() {
            if (potLog.Count > 0)
                return potLog[potLog.Count - 1];
            else
                return null;
        }
        public int GetPotLogCount() {
            return potLog.Count;
        }

        /// <summary>
        /// Runs its body only while no marker exists. It builds the marker under the table on the
        /// holes layer with an audio source, a trigger capsule and shading; UpdateMarkerPositions
        /// resets the capsule centre right after, so the values set here are only a starting point.
        /// </summary>
        private void CreateColliderAndMarker() {
            if (holeMarker == null) {
                holeMarker = new GameObject("Hole Marker");
                holeMarker.transform.parent = table.gameObject.transform;
                holeMarker.tag = "Hole";
                holeMarker.layer = KEY.LAYER_HOLES;

                audioSource = holeMarker.AddComponent<AudioSource>();



                collider = holeMarker.AddComponent<CapsuleCollider>();
                collider.radius = currentSize;
                collider.height = 130;
                collider.isTrigger = true;


                Vector3 wherePocketShouldBeWorld = table.transform.position + position + (position - holeMarker.transform.position);
                collider.center = wherePocketShouldBeWorld + (Vector3.down * (-currentSize * .5f));

                // Provisional placement; UpdateMarkerPositions sets the local position right after
                // creation.
                holeMarker.transform.position = position;

                // An assigned shading object is cloned as a template rather than reused, so each
                // marker gets its own instance.
                if (holeShading == null)
                    holeShading = GameObject.Instantiate(table.holeShader);
                else
                    holeShading = GameObject.Instantiate(holeShading);

                holeShading.transform.parent = holeMarker.transform;
                holeShading.transform.position = table.transform.TransformPoint(position) + Vector3.up * MIN_HOLE_SIZE;

            }
        }

        /// <summary>
        /// Teardown order: drop the camera focus, tell every ball still present, destroy the
        /// marker, then unregister from the table and resize the hole buffers so the next rebuild
        /// leaves this hole out. When no marker was ever created, only the table bookkeeping runs.
        /// </summary>
        public void RemoveMe() {
            if (holeMarker != null) {
                CameraManager.instance.RemoveFocusItem(holeMarker, true);

                int c = BallManager.Instance.ballPersonList.Count;
                while (--c >= 0) {
                    BallPerson ball = BallManager.Instance.ballPersonList[c];
                    // Unity's object truth test skips null and destroyed balls.
                    if (ball) {
                        ball.NotifyPocketRemoved(this);
                    }
                }

                GameObject.Destroy(holeMarker);
                holeMarker = null;
                this.collider = null;
            }

            table.holeCountChanged = true;
            table.holes.Remove(this);
            table.isDirty = true;
            table.HoleCountChangedUpdateTempVectors();
        }

        /// <summary>
        /// Clears the backing field first so the position setter sees a change and reruns the edge
        /// distances and marker placement after inspector edits; originalSize is then re-applied
        /// for clamping.
        /// </summary>
        public void OnValidate() {
            Vector3 tempPos = _position;
            this._position = Vector3.zero;
            this.position = tempPos;
            originalSize = _originalSize;
            isDirty = true;
        }

        /// <summary>
        /// World height from the table's world y plus the local y, without the table's rotation or
        /// scale.
        /// </summary>
        public float GetY() {
            return table.gameObject.transform.position.y + position.y;
        }
    }
    #endregion

    /// <summary>
    /// Holes owned by this table; TableHole's constructor and RemoveMe add and remove themselves.
    /// </summary>
    [SerializeField]
    public List<TableHole> holes = new List<TableHole>();

    public UnityEngine.Mesh mesh = null;
    /// <summary>
    /// Triangulator input, refilled in place by each RegenerateMesh.
    /// </summary>
    Poly2Mesh.Polygon poly = new Poly2Mesh.Polygon();

    public MeshCollider meshCollider;
    public MeshFilter meshFilter;

    /// <summary>
    /// Vertices per stamped hole; sets the length of averageHole, tempHoleStamp and each per-hole
    /// buffer.
    /// </summary>
    private const int HOLE_POINT_SIZE = 30;
    private const float HOLE_RADIUS = 1f;

    /// <summary>
    /// Tiling and texture-window settings, used by GenerateUVsFromMesh.
    /// </summary>
    [SerializeField]
    private float TextureTileX = 1;
    [SerializeField]
    private float TextureTileY = 1;

    [SerializeField]
    private float TextureStartH = 0;
    [SerializeField]
    private float TextureStartV = 0;
    [SerializeField]
    private float TextureW = 1;
    [SerializeField]
    private float TextureH = 1;
    float maxX;
    float maxY;

    private float sizeFluctuation;
    Vector3 v3 = new Vector3();
    [HideInInspector]
    public int animToggle;

    public bool holeCountChanged = true;
    private bool updateUVs=true;
    /// <summary>
    /// When false and no hole is dirty, RegenerateMesh returns without doing any work.
    /// </summary>
    public bool isDirty;
    private float updateUVCountDown;
    private float timer;
    [SerializeField]
    public Vector3[] positions = new Vector3[0];
    /// <summary>
    /// Optional inner outline cut out as an extra hole; replaced on each rebuild by the first
    /// cutHoleUsingPoly's positions when that array is set.
    /// </summary>
    public Vector3[] cutOutPositions = new Vector3[0];
    public bool isColorOnly=true;

    public RugsPolyFilled cutTableShapeOutOfThisPoly;
    public RugsPoly[] cutHoleUsingPoly;
    /// <summary>
    /// One-shot target: the outline is copied into it, and the reference is cleared on the next
    /// OnValidate or RegenerateAll.
    /// </summary>
    public RugsPoly CopyPositionsToRugsPoly;

    /// <summary>
    /// Clears the cached stamp buffers, starts every hole before the first rebuild so its edge data
    /// and marker exist, then forces a rebuild.
    /// </summary>
    private void Start() {
        meshCollider = GetComponent<MeshCollider>();
        updateUVCountDown = 0;
        this.updateUVs = true;
        tempHoleStamp = null;
        averageHole = null;

        isDirty = true;
        for (int i = 0; i < holes.Count; i++)
            holes[i].Start();
        RegenerateMesh();

        if (cutTableShapeOutOfThisPoly != null) {
            cutTableShapeOutOfThisPoly.SetCutout(ref positions, 0, false);
        }
    }

    /// <summary>
    /// Sizes tempHolePositions to one slot per hole, plus one for the cut-out when present. Outside
    /// play mode it is rebuilt from scratch on every call; in play mode the existing arrays are
    /// kept and only grown or shrunk. Example: 3 holes and a cut-out give 4 slots, the last holding
    /// cutOutPositions.Length points.
    /// </summary>
    public void HoleCountChangedUpdateTempVectors() {
        if (tempHolePositions == null || !(Application.isPlaying)) {
            int size = cutOutPositions.Length > 0 ? holes.Count + 1 : holes.Count;
            tempHolePositions = new Vector3[size][];
            for (int i = 0; i < holes.Count; i++) {
                tempHolePositions[i] = new Vector3[HOLE_POINT_SIZE];
            }
            if (cutOutPositions.Length > 0) {
                tempHolePositions[size - 1] = new Vector3[cutOutPositions.Length];
            }
        }

        int desiredSizeOfTempPos = holes.Count;
        if (cutOutPositions.Length > 0)
            desiredSizeOfTempPos++;

        if (tempHolePositions.Length < desiredSizeOfTempPos) {
            int initialSize = tempHolePositions.Length;
            Array.Resize(ref tempHolePositions, desiredSizeOfTempPos);
            // Starting one slot back reallocates the old last slot, which may have held the
            // cut-out but is now a hole slot.
            for (int i = Math.Max(0, initialSize - 1); i < holes.Count; i++) {
                tempHolePositions[i] = new Vector3[HOLE_POINT_SIZE];
            }
            if (cutOutPositions.Length > 0) {
                tempHolePositions[desiredSizeOfTempPos - 1] = new Vector3[cutOutPositions.Length];
            }
        }
        if (tempHolePositions.Length > desiredSizeOfTempPos) {
            Array.Resize(ref tempHolePositions, holes.Count);
        }
    }

    /// <summary>
    /// Editor-side sync only; does nothing in play mode.
    /// </summary>
    public void OnValidate() {
        if (Application.isPlaying)
            return;

        if (CopyPositionsToRugsPoly != null) {
            CopyPositionsToRugsPoly.positions = positions;
            CopyPositionsToRugsPoly.NotifyChanged();
            CopyPositionsToRugsPoly = null;
        }

        if (cutTableShapeOutOfThisPoly != null) {
            cutTableShapeOutOfThisPoly.SetCutout(ref positions, 0, true);
        }
    }

    /// <summary>
    /// Re-links every hole to this table and revalidates it, then forces a rebuild; in play mode
    /// holes are revalidated only while the object is active.
    /// </summary>
    public void RegenerateAll() {
        Debug.Log("regenerate all");
        if (CopyPositionsToRugsPoly != null) {
            CopyPositionsToRugsPoly.positions = positions;
            CopyPositionsToRugsPoly.NotifyChanged();
            CopyPositionsToRugsPoly = null;
        }
        for (int i = 0; i < holes.Count; i++) {
            holes[i].table = this;
            if (!Application.isPlaying || (Application.isPlaying && this.gameObject.activeInHierarchy))
                holes[i].OnValidate();
        }

        isDirty = true;
		RegenerateMesh();
    }
	public void Update()
	{
        int count = holes.Count;
        // Iterates backwards because a closing hole's Update can remove it from holes.
        while (--count >= 0) {
            TableHole hole = holes[count];
            hole.Update();
        }
    }
    /// <summary>
    /// Checks for a rebuild every second fixed step; RegenerateMesh returns early unless something
    /// is dirty.
    /// </summary>
    public void FixedUpdate() {
        float anim_switch = 2f;
        animToggle ++;
        if (animToggle < anim_switch)
            return;
        animToggle = 0;
        timer += Time.deltaTime * anim_switch * 0.8f;

        RegenerateMesh();
    }
    /// <summary>
    /// Stamps each hole into its slot and puts the cut-out in the slot after the holes. The shared
    /// buffer is returned, so its contents change on the next call.
    /// </summary>
    public Vector3[][] PopulateHolePointArray() {
        HoleCountChangedUpdateTempVectors();

        for (int i = 0; i < holes.Count; i++) {
            TableHole hole = holes[i];
            // The copy is needed because StampAverageHole returns the same tempHoleStamp array
            // each time.
            Array.Copy(StampAverageHole(hole), tempHolePositions[i], HOLE_POINT_SIZE);
        }

        if (cutOutPositions != null && cutOutPositions.Length > 0) {
            Array.Copy(cutOutPositions, tempHolePositions[holes.Count], cutOutPositions.Length);
        }


        return tempHolePositions;
    }

    /// <summary>
    /// Tests the point in table-local XZ: it must be inside the outline and outside the cut-out,
    /// and also outside every hole circle when allowHoles is false.
    /// </summary>
    public bool IsOverTablePoly(Vector3 pos, bool allowHoles = true) {
        pos = transform.InverseTransformPoint(pos);
        bool inside = RugsUtilities.IsPointInsidePoly2D(ref positions, pos.x, pos.z);
        if (inside) {
            if (cutOutPositions.Length > 0 && RugsUtilities.IsPointInsidePoly2D(ref cutOutPositions, pos.x, pos.z))
                return false;

            if (allowHoles)
                return true;

            // Converted back to world space because IsOverHoles compares world positions.
            return !IsOverHoles(transform.TransformPoint(pos));
        }
        else
            return false;
    }

    public bool IsOverHoles(Vector3 pos) {
        int c = holes.Count;
        while (--c >= 0) {
            TableHole hole = holes[c];
            // The XZ distance is compared against the current radius, not the edge-clipped stamp.
            if (RugsUtilities.Vector3XZSqrDistance(pos, hole.GetGlobalPosition()) <= hole.currentSize * hole.currentSize) {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Casts only against the holes layer, where the marker triggers live; whether triggers count
    /// follows the physics query settings.
    /// </summary>
    public bool GoesOverHoles(Vector3 origin, Vector3 destination) {
        Vector3 dir = destination - origin;
        Ray ray = new Ray(origin, dir);
        RaycastHit hit;
        return Physics.Raycast(ray, out hit, dir.magnitude, 1 << KEY.LAYER_HOLES);
    }

    public Vector3[] steinerPoints = new Vector3[0];
    public int steinerGridSize = 10;
    /// <summary>
    /// Places grid points every steinerGridSize units across the outline's symmetric bounds, inset
    /// by one cell, and keeps those on the surface and away from holes. Example: maxX 35, grid 10
    /// gives x at −25, −15, −5, 5 and 15. When disabled, steinerPoints keeps whatever it holds.
    /// </summary>
    public void GenerateSteinerMesh() {
        Vector3 position = Vector3.zero;
        if (automaticallyAddSteinerPointGrid) {
            maxX = 0;
            maxY = 0;
            for (int i = 0; i < positions.Length; i++) {
                maxX = Mathf.Max(maxX, Mathf.Abs(positions[i].x));
                maxY = Mathf.Max(maxY, Mathf.Abs(positions[i].z));
            }
            this.steinerPointCount = 0;
            int endX = (int)maxX - steinerGridSize;
            int endY = (int)maxY - steinerGridSize;
            for (int x = (int)-maxX + steinerGridSize; x < endX; x += steinerGridSize) {
                for (int y = (int)-maxY + steinerGridSize; y < endY; y += steinerGridSize) {
                    position.x = x;
                    position.z = y;
                    // allowHoles false drops points inside any hole at its current size; the point
                    // goes to world space because IsOverTablePoly expects world input.
                    if (IsOverTablePoly(transform.TransformPoint(position), false)) {
                        this.steinerPointCount++;
                        Array.Resize(ref steinerPoints, this.steinerPointCount);
                        this.steinerPoints[this.steinerPointCount - 1] = position;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Lazy rebuild: feeds the outline, holes and Steiner points to the triangulator, adds UVs and
    /// colours, pushes the result into the MeshFilter and MeshCollider, then passes the outline to
    /// child edge renderers.
    /// </summary>
    public void RegenerateMesh() {

        if (!isDirty) {
            // Every dirty hole's flag is cleared here, so one change causes one rebuild rather
            // than repeated ones.
            for (int i = 0; i < holes.Count; i++) {
                if (holes[i].isDirty) {
                    holes[i].isDirty = false;
                    isDirty = true;
                }
            }
            if (!isDirty)
                return;
        }
        this.isDirty = false;



        this.poly.outside = positions;

        if (this.cutHoleUsingPoly != null && cutHoleUsingPoly.Length > 0) {
            // Only the first cut polygon is used.
            this.cutOutPositions = this.cutHoleUsingPoly[0].positions;
        }

        if (holes == null || holes.Count == 0) {
            this.poly.holes = new Vector3[0][];
        }
        else {
            this.poly.holes = PopulateHolePointArray();
        }

        GenerateSteinerMesh();
        this.poly.steinerPoints = this.steinerPoints;
        // The UV inputs are cleared because GenerateUVsFromMesh supplies UVs afterwards.
        this.poly.holesUVs = null;
        this.poly.steinerUVs = null;
        this.poly.outsideUVs = null;
        if (mesh == null) {

            mesh = new Mesh();
        }

        // In play mode the data is copied into the MeshFilter's own mesh instance, which keeps the
        // reusable mesh apart from the rendered one; the collider then takes sharedMesh, which is
        // that instance. In edit mode the mesh object is assigned directly.
        if (Application.isPlaying) {
            if (meshFilter == null)
                meshFilter = GetComponent<MeshFilter>();

            Poly2Mesh.CreateMesh(poly, ref mesh);
            GenerateUVsFromMesh(ref mesh);
            this.meshFilter.mesh.Clear();

            this.meshFilter.mesh.vertices = mesh.vertices;
            this.meshFilter.mesh.triangles = mesh.triangles;
            this.meshFilter.mesh.uv = mesh.uv;
            this.meshFilter.mesh.colors32 = mesh.colors32;
            if (meshCollider != null) {
                meshCollider.sharedMesh = meshFilter.sharedMesh;
            }
        }
        else {
            Poly2Mesh.CreateMesh(poly, ref mesh);
            GenerateUVsFromMesh(ref mesh);
            meshFilter = GetComponent<MeshFilter>();
            meshFilter.mesh = mesh;
            GetComponent<MeshCollider>().sharedMesh = mesh;
        }

        // Child outline renderers are refreshed with the outline on every rebuild.
        FlatLineRenderer rend = GetComponentInChildren<FlatLineRenderer>();
        if (rend)
            rend.SetPoints(positions);

        AutoTableEdges autoLin = GetComponentInChildren<AutoTableEdges>();
        if (autoLin)
            autoLin.SetPoints(positions);
    }

    /// <summary>
    /// Maps vertex XZ into UVs using the outline's symmetric extent. Example: maxX 20, start 0,
    /// width 1, tile 1 gives slope 1/40 and offset 0.5, so x = 10 maps to 0.75.
    /// </summary>
    public void GenerateUVsFromMesh(ref Mesh mesh) {

        if (updateUVs || true) {
            //UNITY UV 0,0 is BOTTOM LEFT
            maxX = 0;
            maxY = 0;

            for (int i = 0; i < positions.Length; i++) {
                Vector3 v3 = positions[i];
                maxX = Mathf.Max(maxX, Mathf.Abs(v3.x));
                maxY = Mathf.Max(maxY, Mathf.Abs(v3.z));
            }


            if (UVS == null || UVS.Length != mesh.vertexCount)
                UVS = new Vector2[mesh.vertexCount];
            if (colors == null || colors.Length != mesh.vertexCount)
                colors = new Color32[mesh.vertexCount];

            float UVMULTIPLIERX = 1 / (maxX * 2);
            float UVMULTIPLIERY = 1 / (maxY * 2);

            float UVXW = (1 / (maxX * 2)) * TextureW;
            float UVYH = (1 / (maxY * 2)) * TextureH;

            // The offset centres the chosen texture window. Example: start 0.2, width 0.5, tile 1
            // gives offset 0.45, so x from −maxX to +maxX spans 0.2 to 0.7; with tile 2 the range
            // becomes 0.2 to 1.2.
            float NAdjustXTO0XROffset = (TextureStartH + TextureW * 0.5f);
            float NAdjustYTO0YROffset = (TextureStartV + TextureH * 0.5f);
            NAdjustXTO0XROffset += TextureW * (TextureTileX - 1) * 0.5f;
            NAdjustYTO0YROffset += TextureH * (TextureTileY - 1) * 0.5f;


            UVXW *= TextureTileX;
            UVYH *= TextureTileY;


            // val and valZ run from 0 to 1 across the extent and drive the corner blend: TL and TR
            // apply at valZ 0 (the −z edge) and BL and BR at +z. The UVs use the plain 0..1
            // mapping without the texture settings.
            if (isColorOnly) {
                UVXW = (1 / (maxX * 2));
                UVYH = (1 / (maxY * 2));
                NAdjustXTO0XROffset =  0.5f;
                NAdjustYTO0YROffset = 0.5f;
                for (int i = 0; i < mesh.vertexCount; i++) {
                    float val = mesh.vertices[i].x * UVMULTIPLIERX + NAdjustXTO0XROffset;
                    float valZ = mesh.vertices[i].z * UVMULTIPLIERY + NAdjustYTO0YROffset;

                    //left to right hard code top bottom as no matter what the table in south/east/west/north
                    //then the color is only selected by the changing values in the inspector
                    Color32 colorTop = Color32.Lerp(colourTL, colourTR, val);
                    Color32 colorBottom = Color32.Lerp(colourBL, colourBR, val);
                    colors[i] = Color32.Lerp(colorTop, colorBottom, valZ);

                    val = mesh.vertices[i].x * UVXW + NAdjustXTO0XROffset;
                    valZ = mesh.vertices[i].z * UVYH + NAdjustYTO0YROffset;
                    UVS[i] = new Vector2(val, valZ);

                }
                mesh.colors32 = colors;
                mesh.uv = UVS;
            }
            else {

                for (int i = 0; i < mesh.vertexCount; i++) {
                    float val = mesh.vertices[i].x * UVXW + NAdjustXTO0XROffset;
                    float valZ = mesh.vertices[i].z * UVYH + NAdjustYTO0YROffset;

                    UVS[i] = new Vector2(val, valZ);

                }
                mesh.uv = UVS;
            }
        }
    }


    /// <summary>
    /// Steps the angle down from 2π by 2π/30 (12°), starting on the +x direction, writing
    /// unit-radius points in the XZ plane.
    /// </summary>
    public void SetupAverageHole() {
        if (averageHole == null || !Application.isPlaying) {
            averageHole = new Vector3[HOLE_POINT_SIZE];
            int count = 0;
            float angle = Mathf.PI * 2;
            float anglePos = angle / ((float)HOLE_POINT_SIZE);
            while (angle >= anglePos) {
                try {
                    averageHole[count] = new Vector3(HOLE_RADIUS * Mathf.Cos(angle), 0, HOLE_RADIUS * Mathf.Sin(angle));
                } catch {
                    Debug.Log("Ooops" + count.ToString() + " _ " + angle.ToString() + " _ " + anglePos.ToString());
                }
                angle -= anglePos;
                count++;
            }
        }
    }
    /// <summary>
    /// Circle of the given radius around offset, written into the shared stamp buffer, with no edge
    /// clipping.
    /// </summary>
    Vector3[] GetAverageHole(float size, Vector3 offset) {
        SetupAverageHole();
        if (tempHoleStamp == null || !Application.isPlaying)
            tempHoleStamp = new Vector3[HOLE_POINT_SIZE];
        for (int i = 0; i < HOLE_POINT_SIZE; i++) {
            tempHoleStamp[i] = averageHole[i] * (size);
            tempHoleStamp[i] += offset;
        }
        return tempHoleStamp;
    }

    /// <summary>
    /// Each point's radius is min(currentSize, that direction's edge cap). Example: size 4 with a
    /// cap of 2.7 in one direction puts that point 2.7 from the centre, flattening the side that
    /// faces the outline.
    /// </summary>
    Vector3[] StampAverageHole(TableHole hole) {
        SetupAverageHole();
        if (tempHoleStamp == null || !Application.isPlaying)
             tempHoleStamp = new Vector3[HOLE_POINT_SIZE];
        for (int i = 0; i < HOLE_POINT_SIZE; i++)
        {
            tempHoleStamp[i] = averageHole[i]* Math.Min(hole.currentSize, hole.pointDistancesToEdge[i]);
            tempHoleStamp[i] += hole.position;
        }
        return tempHoleStamp;
    }

    /// <summary>
    /// Marks the outline dirty only when the point actually changes. If the outline is reversed to
    /// stay clockwise, indexes then refer to different points, so callers holding an index must
    /// look it up again.
    /// </summary>
    public void MovePointTo(Vector3 newPos, int index) {

        if (positions[index]!=newPos) {
            positions[index]=newPos; isDirty = true; }
        if (!PridedexUtils.IsClockwise(ref positions))
            System.Array.Reverse(positions);
    }

    private static bool firstRun = false;

    /// <summary>
    /// Returns null when the centre lies outside the outline, tested in local XZ. The settings are
    /// applied after construction because the constructor resets the countdown to -1.
    /// </summary>
    public TableHole AddHole(Vector3 _pos, float size,bool animateIn, bool closeIfColourBallPotted, float closeInXSeconds = -1,
         DirectionRange _ejectDirectionRange = null, float _ejectDuration = 2f, float _ejectDistance = 25) {

        if (!PridedexUtils.IsPointInsidePoly2D(ref positions, _pos.x, _pos.z)) {
            return null;
        }

        TableHole tableHole = new TableHole(_pos, size, this);
        tableHole.autoCloseInThisManySeconds = closeInXSeconds;
        tableHole.closeAfterColourBallPotted = closeIfColourBallPotted;
        tableHole.EjectDistance = _ejectDistance;
        tableHole.EjectDuration = _ejectDuration;
        if (_ejectDirectionRange == null) {
            tableHole.EjectDirection = new DirectionRange(0, 360);
        }
        else {
            tableHole.EjectDirection = _ejectDirectionRange;
        }
        // targetSize keeps the requested size, so starting at 0.1 lets Update ease the hole open.
        if (animateIn)
            tableHole.currentSize = 0.1f;
        return tableHole;
    }
}

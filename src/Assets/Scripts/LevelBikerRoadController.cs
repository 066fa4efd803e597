/*
 * Animates a scrolling road: the road material's texture offset advances with roadSpeed, and two
 * points of a RugsPolyFlatLine swing sideways on a sine so the road appears to curve. One prop at
 * a time is moved along +X from -400 to 400, and PropHasPassedWhiteBall records whether it is
 * beyond the white ball. Another prop is chosen after a random pause. The static instance is set
 * in Awake and cleared in OnDestroy.
 */
using UnityEngine;
using Rugs.XNet.Unity.UI;
using Rugs.XNet.Unity;
using Rugs;

public class LevelBikerRoadController : MonoBehaviour
{
    /// <summary>
    /// Points to the live controller between Awake and OnDestroy, and is null otherwise.
    /// </summary>
    public static LevelBikerRoadController instance = null;

    Material roadSurfaceMaterial;
    public float roadSpeed = 3;
    public float roadCurveFrameTime = 0.05f;
    /// <summary>
    /// Counts down to the next curve update, so the line's points move every roadCurveFrameTime
    /// seconds rather than every frame.
    /// </summary>
    float currentRoadCurveFrameTime = 0.05f;
    float roadTextureSpeed;
    MeshRenderer meshRenderer;
    RugsPolyFlatLine flatLine;
    Vector3 point0StartPosition;
    Vector3 point2StartPosition;
    public GameObject[] RoadProps;
    GameObject currentProp;

    float timeBeforeNextProp = 0;

    Vector3 tv;

    /// <summary>
    /// Re-evaluated each frame while a prop is moving, and forced true once the prop leaves at x
    /// &gt; 400.
    /// </summary>
    public bool PropHasPassedWhiteBall;

    /// <summary>
    /// Awake is called when the script instance is being loaded.
    /// </summary>
    void Awake()
    {
        instance = this;
    }
    void OnDestroy()
    {
        instance = null;
    }

    void Start()
    {
        currentRoadCurveFrameTime = roadCurveFrameTime;
        meshRenderer = GetComponent<MeshRenderer>();
        roadSurfaceMaterial = meshRenderer.material;
        flatLine = GetComponent<RugsPolyFlatLine>();
        flatLine.minimiseResizing = true;
        // The scroll rate is texture width divided by textureHeight, so a 512-wide texture with
        // textureHeight 256 scrolls 2 offset units per unit of roadSpeed per second.
        roadTextureSpeed = flatLine.textureHeight / (float)roadSurfaceMaterial.mainTexture.width;
        roadTextureSpeed = 1 / roadTextureSpeed;

        point0StartPosition = flatLine.positions[0];
        point2StartPosition = flatLine.positions[2];
    }
    
    void Update()
    {
        roadSurfaceMaterial.mainTextureOffset += Vector2.right * roadTextureSpeed * roadSpeed * Time.deltaTime;

        currentRoadCurveFrameTime -= Time.deltaTime;
        if (currentRoadCurveFrameTime <= 0)
        {
            currentRoadCurveFrameTime = roadCurveFrameTime;

            // Points 0 and 2 get the same offset of up to 15 units along Z from their start
            // positions, repeating every π seconds from sin(2t).
            flatLine.MovePointTo(point0StartPosition + (Vector3.forward * Mathf.Sin(Time.timeSinceLevelLoad * 2f) * 15), 0);
            flatLine.MovePointTo(point2StartPosition + (Vector3.forward * Mathf.Sin(Time.timeSinceLevelLoad * 2f) * 15), 2);
        }


        if (currentProp != null)
        {
            tv = currentProp.transform.position;
            // The prop moves 150 units per second per unit of roadSpeed, so at roadSpeed 3 it
            // covers the 800 units from -400 to 400 in about 1.8 seconds.
            tv.x += Time.deltaTime * roadSpeed * 150;
            currentProp.transform.position = tv;

            PropHasPassedWhiteBall = tv.x > BallPerson.WhiteBall1.GetX();

            // Past x 400 the prop is released, and the next one waits a random 0 to 10 seconds.
            if (tv.x > 400)
            {
                PropHasPassedWhiteBall = true;
                currentProp = null;
                timeBeforeNextProp = UnityEngine.Random.Range(0f, 10f);
            }
        }
        else
        {
            // Props are existing scene objects that are moved back to x -400, not spawned.
            timeBeforeNextProp -= Time.deltaTime;
            if (timeBeforeNextProp <= 0)
            {
                //choose a new prop

                currentProp = RoadProps[UnityEngine.Random.Range(0, RoadProps.Length)];
                // A null entry in RoadProps leaves currentProp null with the timer still at or
                // below zero, so a new pick is made on the next frame.
                if (currentProp != null)
                {
                    tv = currentProp.transform.position;
                    tv.x = -400;
                    currentProp.transform.position = tv;

                    PropHasPassedWhiteBall = false;
                }
            }
        }
    }

    private bool isPointOnRoad(Vector3 position)
    {

        return true;
    }
}

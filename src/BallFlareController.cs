/*
 * Spins a particle flare over a ball and colours it from a list of colour sets. SetColor adds a
 * set and RemoveColor drops one, and both mark the colours dirty. FixedUpdate turns the container
 * about a drifting axis while blowing, at a rate scaled by the parent ball's speed. When the
 * colours are dirty it also rebuilds the particles' start gradient and the blob sprite tints.
 * Start must run before any rebuild, because it creates the container and loads the particle
 * prefab. Static helpers create a pocket flare prefab at a position or under a table pocket.
 */
using System.Collections;
using System.Collections.Generic;
using Rugs;
using UnityEngine;

public class BallFlareController : MonoBehaviour
{
    GameObject particalObjectResource;
    GameObject container;
    BallPerson ballPerson;

    Quaternion containerQuaternion;
    Vector3 rotationAxisVector;

    public int particalMax = 10;

    public GameObject currentPocket;

    new ParticleSystem particleSystem;

    bool blow = true;
    float radius = 4f;

    public Color[] flareColors;
    public float defaultAlpha = 0.52f;

    public List<Color[]> colourSets;
    public int tintColorSize = 0;

    bool colorsChanged;
    Color[] fullColoursList;
    GradientColorKey[] fullColourKeyList;
    GradientAlphaKey[] fullAlphaKeyList;

    SpriteRenderer[] blobSprites;

    private void Awake()
    {
        // Four white entries at the default alpha, so the indexed SetColor overload accepts
        // indices 0 to 3.
        flareColors = new Color[] { new Color(1, 1, 1, defaultAlpha),
                                    new Color(1, 1, 1, defaultAlpha),
                                    new Color(1, 1, 1, defaultAlpha),
                                    new Color(1, 1, 1, defaultAlpha) };

        tintColorSize = 0;

        //list of colour sets, new sets are added everytime this flare is used
        colourSets = new List<Color[]>();
    }

    public void SetColor(int index, float r, float g, float b, float a = -1)
    {
        // -1 means no alpha was given, so an explicit alpha of exactly -1 also falls back to
        // defaultAlpha.
        if (a == -1)
        {
            a = defaultAlpha;
        }

        // Only flareColors changes here; the dirty flag makes the next FixedUpdate rebuild the
        // particle colours from colourSets.
        flareColors[index].r = r;
        flareColors[index].g = g;
        flareColors[index].b = b;
        flareColors[index].a = a;
        colorsChanged = true;
    }

    public void SetColor(int index, Color[] colors)
    {
        //check if its in any sets and if so skip
        Color setcolor = colors[0];
        // Sets are told apart by the RGB of their first colour, alpha ignored. A new set whose
        // first colour matches an existing set's first colour is skipped even if its other colours
        // differ, and colors needs at least one element.
        for (int ci = 0; ci < colourSets.Count; ci++)
        {
            Color test = colourSets[ci][0];
            if (test.r == setcolor.r &&
                test.g == setcolor.g &&
                test.b == setcolor.b)
            {
                return;
            }
        }

        colourSets.Add(colors);
        colorsChanged = true;
    }

    private void RefreshUpdatedColours()
    {
        int len = 0;

        //sum total length of all colours
        for (int ci = 0; ci < colourSets.Count; ci++)
        {
            // Every colour of every set becomes its own gradient key, so len is the total colour
            // count across sets.
            len = len + colourSets[ci].Length;
        }

        //clear new colours list
        fullColoursList = new Color[len];
        fullColourKeyList = new GradientColorKey[len];
        fullAlphaKeyList = new GradientAlphaKey[len];

        //set start and end times
        float timeIncrement = len > 0 ? 1.0f / len : 0;

        //loop again assigning everything to evenly spaced gradient colour stops
        int newIndex = 0;
        for (int ci = 0; ci < colourSets.Count; ci++)
        {
            Color[] set = colourSets[ci];
            for (int count = 0; count < set.Length; count++)
            {
                // Keys start one step in, not at 0. With sets of 2 and 3 colours, len is 5 and
                // keys sit at 0.2, 0.4, 0.6, 0.8 and 1.0.
                fullColourKeyList[newIndex] = new GradientColorKey(set[count], timeIncrement * (1 + newIndex));
                // Every alpha key is 1, so the alpha stored in the set colours does not reach the
                // particles.
                fullAlphaKeyList[newIndex] = new GradientAlphaKey(1, timeIncrement * (1 + newIndex));
                fullColoursList[newIndex] = set[count];
                newIndex++;
            }
        }

        Gradient gradient = new Gradient();
        // A Fixed gradient sampled with RandomColor gives each particle one of the key colours,
        // picked at random, rather than a blend.
        gradient.mode = GradientMode.Fixed;
        gradient.SetKeys(fullColourKeyList, fullAlphaKeyList);
        ParticleSystem.MinMaxGradient mmg = new ParticleSystem.MinMaxGradient(gradient)
        {
            mode = ParticleSystemGradientMode.RandomColor
        };

        var main = particleSystem.main;
        main.startColor = mmg;

        // The length check avoids a modulo by zero. Blobs cycle through the flattened colours, so
        // 5 blobs and 2 colours get colours 0, 1, 0, 1, 0.
        if(blobSprites != null && fullColoursList.Length > 0)
        {
            for(int bs = 0; bs < blobSprites.Length; bs++)
            {
                blobSprites[bs].color = fullColoursList[bs % fullColoursList.Length];
            }
        }
    }

    //returns true if no sets were left (and this gets destroyed)
    public bool RemoveColor(float r, float g, float b)
    {
        // Removes the first set that contains the RGB at any position, alpha ignored; at most one
        // set goes per call.
        for (int ci = 0; ci < colourSets.Count; ci++)
        {
            Color[] set = colourSets[ci];
            foreach (Color c in set)
            {
                if (c.r == r && c.g == g && c.b == b)
                {
                    colourSets.RemoveAt(ci);

                    // Destroying this component runs OnDestroy, which also removes the spinning
                    // container.
                    if (colourSets.Count == 0)
                    {
                        //remove this object because there's no longer a single flare left
                        Destroy(this);
                        return true;
                    }

                    colorsChanged = true;

                    return false;
                }
            }
        }

        return false;
    }

    private void OnDestroy()
    {
        if (container != null && container.activeInHierarchy)
        {
            Destroy(container);
            container = null;
        }
    }

    // Use this for initialization
    void Start()
    {
        rotationAxisVector = Vector3.up;
        containerQuaternion = new Quaternion();
        container = new GameObject();
        container.transform.SetParent(this.gameObject.transform);
        container.transform.localScale = Vector3.one;
        // The flare sits 0.4 units above this object, and the spin is applied to this container,
        // not to the ball.
        container.transform.localPosition = Vector3.up * 0.4f;

        // Get the ball person for instantiation
        ballPerson = this.GetComponentInParent<BallPerson>();

        if (particleSystem == null)
        {
            // Loads the particle prefab from Resources and creates it under the container, keeping
            // the first ParticleSystem found in it.
            particalObjectResource = Resources.Load<GameObject>("_Prefabs/PocketFlareBallMagic");
            GameObject centerFlare = Instantiate(particalObjectResource, container.transform);
            particleSystem = centerFlare.GetComponentInChildren<ParticleSystem>();
        }

        //grab all individual sprite renders for the magic blobs
        Transform particles = container.transform.GetChild(0).Find("Blobs");
        // The container's first child must exist, but a missing Blobs child leaves blobSprites
        // null, which the colour rebuild skips.
        if (particles != null)
        {
            blobSprites = particles.GetComponentsInChildren<SpriteRenderer>();
        }

        blow = true;
    }

    /// <summary>
    /// Once called, blow stays false until Start runs again. This stops the particles and also
    /// freezes the container spin in FixedUpdate.
    /// </summary>
    public void setSuck()
    {
        if (blow)
        {
            blow = false;

            Vector3 pos = this.transform.position;
            particleSystem.Stop();
        }
    }


    // Update is called once per frame
    void FixedUpdate()
    {
        Vector3 CenterPoint = Vector3.zero;
        // Example: a ball speed of 20 gives 0.6 + 0.5 = 1.1; with no parent ball the rate is 1.
        float shineSpeed = (ballPerson != null ? (0.6f + ballPerson.speed * 0.025f) : 1) ;

        if (blow)
        {
            // The spin axis is itself turned each step, so the flare tumbles instead of turning
            // about a fixed line. At a rate of 1 the container turns 180 degrees per second.
            rotationAxisVector = Quaternion.Euler(shineSpeed * 60.0f * Time.deltaTime, shineSpeed * 60.0f * Time.deltaTime, 0) * rotationAxisVector;            
            container.transform.localRotation *= Quaternion.AngleAxis(Time.deltaTime * 180.0f * shineSpeed, rotationAxisVector);
        }

        // Several colour changes within one step are folded into a single rebuild.
        if (colorsChanged)
        {
            colorsChanged = false;
            int size = tintColorSize > 0 ? tintColorSize : 1;

            RefreshUpdatedColours();                       
        }
    }

    /// <summary>
    /// Run as a coroutine: the trail time is -1 until the end of the frame, then set to 0.7
    /// seconds.
    /// </summary>
    IEnumerator ResetTrails(TrailRenderer trail)
    {
        trail.time = -1;
        yield return new WaitForEndOfFrame();
        trail.time = 0.7f;
    }

    public static PocketFlareController CreatePocketFlare(TablePoly.TableHole pocket)
    {
        Vector3 position = pocket.position;
        // Uses the pocket's X and Z with a fixed height of -11.3, and records the pocket on the
        // new flare.
        position.y = -11.3f;
        PocketFlareController pocketFlare = CreatePocketFlare(position);
        pocketFlare.currentPocket = pocket;

        return pocketFlare;
    }

    public static PocketFlareController CreatePocketFlare(Vector3 position)
    {
        var prefab = Resources.Load<GameObject> ("_Prefabs/PocketFlare");
        var flareObject = Instantiate(prefab);
        // The prefab's root must carry a PocketFlareController, otherwise GetComponent returns
        // null and the next line throws.
        PocketFlareController pocketFlare = flareObject.GetComponent<PocketFlareController>();
        flareObject.transform.position = position;

        return pocketFlare;
    }
}

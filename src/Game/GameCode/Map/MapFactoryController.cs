/*
 * Drives the factory, meter and swamp on the map from how many of two level markers are complete.
 * Start picks animation states by that count. When both levels are done, SwampActivationSequence
 * waits, plays the Die animations, swaps the dried swamp for the wet one and the closed ski access
 * for the open one, saves mapFactoryFallen and grows the wet swamp polygons from zero. A saved
 * fall skips all this and shows the final state. A cheat registered with the map controller can
 * also start the sequence.
 */
using UnityEngine;
using System.Collections;

public class MapFactoryController : MonoBehaviour
{
    public Animator meterAnim;
    public Animator tankAnim;
    public LevelMarker levelMarker1;
    public LevelMarker levelMarker2;
    public GameObject driedSwamp;
    public GameObject wetSwamp;
    public GameObject skiAccessOpen;
    public GameObject skiAccessClosed;
    public RugsPolyFilled wetSwampInnerPoly;
    public RugsPolyFilled wetSwampOuterPoly;
    bool teetering;
    bool fallSequencePlaying;

    // Use this for initialization
    void Start()
    {

        teetering = false;
        fallSequencePlaying = false;
        if (GameController.Instance.saveData.mapFactoryFallen)
        {
            // skip right to the show, but don't wait long
            tankAnim.Play("Dead");
            meterAnim.Play("Dead");
            driedSwamp.SetActive(false);
            wetSwamp.SetActive(true);
            skiAccessClosed.SetActive(false);
            skiAccessOpen.SetActive(true);
        }
        else
        {
            // count off the state
            int levelCompletes = 0;
            if (GameController.Instance.saveData.IsLevelComplete(levelMarker1.areaIndex, levelMarker1.levelIndex))
                ++levelCompletes;
            if (GameController.Instance.saveData.IsLevelComplete(levelMarker2.areaIndex, levelMarker2.levelIndex))
                ++levelCompletes;
            // Example: with one level complete and just completed, the meter plays "1-2" and the
            // tank plays "2". If no level was just completed, the meter plays "2".
            bool hasJustCompletedLevel = (levelMarker1.justCompleted() || levelMarker2.justCompleted());


            if (hasJustCompletedLevel)
                meterAnim.Play(levelCompletes.ToString() + "-" + (levelCompletes + 1).ToString());
                
            else
                meterAnim.Play((levelCompletes + 1).ToString());
            tankAnim.Play((levelCompletes + 1).ToString());
            if (levelCompletes == 2 && !GameController.Instance.saveData.mapFactoryFallen)
            {
                StartCoroutine(SwampActivationSequence(0.3f));
                teetering = true;
            }
            // These run even when the sequence has just started; the coroutine flips them after
            // its 4 second wait.
            driedSwamp.SetActive(true);
            wetSwamp.SetActive(false);
            skiAccessClosed.SetActive(true);
            skiAccessOpen.SetActive(false);
        }

        MapController.Instance.AddCheat("Start Swamp Intro", CheatSwampIntro);
    }

    void CheatSwampIntro()
    {
        // Stops the cheat from starting a second sequence while one is already running.
        if (fallSequencePlaying)
            return;
        StartCoroutine(SwampActivationSequence(0.3f));
        teetering = true;
    }
        

    // Update is called once per frame
    void Update()
    {
    }

    public void TurnOnSwamp()
    {
        driedSwamp.SetActive(false);
        wetSwamp.SetActive(true);
        
        skiAccessClosed.SetActive(false);
        skiAccessOpen.SetActive(true);
    }

    /// <summary>
    /// The delay parameter is the gap between the Die animations and the swamp swap; the fixed 4
    /// second wait comes first. The parameter is then reused for the 0.2 second gap between the
    /// outer and inner polygon scale-ups.
    /// </summary>
    public IEnumerator SwampActivationSequence(float delay)
    {
        fallSequencePlaying = true;
        yield return new WaitForSeconds(4);

        teetering = false;
        Rugs.SFXController.Play("MAP_SWAMP_ACTIVATE", WorldWhiteBallController3D.instance.audioSource, -1, -1, false);
        tankAnim.Play("Die");
        meterAnim.Play("Die");

        yield return new WaitForSeconds(delay);

        TurnOnSwamp();
        GameController.Instance.saveData.mapFactoryFallen = true;


        wetSwampOuterPoly.transform.localScale = wetSwampInnerPoly.transform.localScale = Vector3.zero;
        iTween.ScaleTo(wetSwampOuterPoly.gameObject, Vector3.one, 1f);

        delay = 0.2f;
        while (delay > 0)
        {
            yield return null;
            delay -= Time.deltaTime;
        }
        //scale up the inner polygon

        iTween.ScaleTo(wetSwampInnerPoly.gameObject, Vector3.one, 1f);
    }
}

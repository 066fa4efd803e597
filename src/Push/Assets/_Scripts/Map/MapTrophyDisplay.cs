/*
 * Shows a level marker's trophy icons on the map. SetNewTrophyDisplay loads the prefab once,
 * instantiates it under the marker and calls Setup. Setup reads the trophy count and, on its first
 * call, loads the shared sprites into static fields. Show fills the renderers with the level's
 * trophies in a fixed order (timer, shot count, all balls, no fouls), tints each by its saved
 * medal, and starts the Animator. Hide clears the Show flag.
 */
using Rugs;
using TMPro;
using UnityEngine;

public class MapTrophyDisplay : MonoBehaviour {
    public Animator anim;
    public SpriteRenderer[] trophySpriteRenderers;
    public LevelMarker levelMarker;
    /// <summary>
    /// Prefab cache shared by every display, loaded on the first SetNewTrophyDisplay.
    /// </summary>
    private static GameObject Resourse;
    private int trophyCount;
    private bool activatedSprites;
    /// <summary>
    /// Static sprite caches, filled by the first Setup and shared by every display.
    /// </summary>
    private static Sprite[] ResourceShotSprites = null;
    private static Sprite ResourceTimerSprite = null;
    private static Sprite ResourceAllBallsSprite = null;
    private static Sprite ResourceNoFoulsSprite = null;

    /// <summary>
    /// Indexed by a saved trophy result cast to int, so those values must stay within 0 to 3.
    /// </summary>
    public static Color[] MEDAL_COLORS = 
        {
            //Locked
            new Color(0.3019608f, 0.5372549f, 0.7019608f, 0.6f), 
            //Bronze
            new Color(0.654902f, 0.2509804f, 0.0470588f, 1), 
            //Silver
            new Color(0.6f, 0.6f, 0.6f, 1), 
            //gold
            new Color(0.8235294f, 0.5529412f, 0.02745098f, 1)
        };
    
    internal bool showing;
    
    void Awake() {
        showing = false;
    }

    public void Setup() {
        activatedSprites = false;

        // A marker without level properties gets count 0, so setupSprites assigns nothing.
        if (levelMarker.levelProperties != null) {
            trophyCount = levelMarker.levelProperties.trophyCount;
        } else
            trophyCount = 0;

        if (MapTrophyDisplay.ResourceShotSprites == null) {
            // Twenty-one shot sprites cover shot targets 0 to 20; index i loads map_trophy_cue_i.
            MapTrophyDisplay.ResourceShotSprites = new Sprite[21];
            
            MapTrophyDisplay.ResourceShotSprites[0] = Resources.Load<Sprite>("_Images/Trophies/map_trophy_cue_0");
            for (int i = 1; i < MapTrophyDisplay.ResourceShotSprites.Length; i++) {
                MapTrophyDisplay.ResourceShotSprites[i] = Resources.Load<Sprite>("_Images/Trophies/map_trophy_cue_" + i);
            }

            MapTrophyDisplay.ResourceTimerSprite = Resources.Load<Sprite>("_Images/Trophies/map_trophy_time");
            MapTrophyDisplay.ResourceAllBallsSprite = Resources.Load<Sprite>("_Images/Trophies/map_trophy_balls");
            MapTrophyDisplay.ResourceNoFoulsSprite = Resources.Load<Sprite>("_Images/Trophies/map_trophy_sock");
        }
    }

    void setupSprites() {
        if (!activatedSprites && trophyCount > 0) {
            // currentIndex packs the enabled trophies into consecutive renderers; for example, a
            // level with only no-fouls uses renderer 0.
            int currentIndex = 0;
            if (levelMarker.levelProperties.hasTrophyTimer) {
                trophySpriteRenderers[currentIndex].sprite = MapTrophyDisplay.ResourceTimerSprite;
                trophySpriteRenderers[currentIndex].color = MEDAL_COLORS[(int) levelMarker.levelSaveData.trophyTime];
                currentIndex++;
            }

            if (levelMarker.levelProperties.hasTrophyShotCount) {
                int trophySpawnedShot = levelMarker.levelProperties.trophyShots;                
                // Shot targets above 20 use the last sprite and log; for example, 25 shows sprite
                // 20.
                if (trophySpawnedShot >= MapTrophyDisplay.ResourceShotSprites.Length){
                    trophySpawnedShot = MapTrophyDisplay.ResourceShotSprites.Length-1;
                    Debug.Log("Trophy frame for "+levelMarker.levelProperties.name + " overflowed");
                }
                trophySpriteRenderers[currentIndex].sprite = MapTrophyDisplay.ResourceShotSprites[trophySpawnedShot];
                trophySpriteRenderers[currentIndex].color = MEDAL_COLORS[(int) levelMarker.levelSaveData.trophyShotsTaken];
                currentIndex++;
            }

            if (levelMarker.levelProperties.hasTrophyAllBalls) {
                trophySpriteRenderers[currentIndex].sprite = MapTrophyDisplay.ResourceAllBallsSprite;
                trophySpriteRenderers[currentIndex].color = MEDAL_COLORS[(int) levelMarker.levelSaveData.trophyAllBalls];
                currentIndex++;
            }

            if (levelMarker.levelProperties.hasTrophyNoFouls) {
                trophySpriteRenderers[currentIndex].sprite = MapTrophyDisplay.ResourceNoFoulsSprite;
                trophySpriteRenderers[currentIndex].color = MEDAL_COLORS[(int) levelMarker.levelSaveData.trophyNoFoul];
                currentIndex++;
            }
        }
    }

    public void Show() {
        showing = true;
        setupSprites();
        anim.enabled = true;
        anim.SetBool("Show", true);
    }

    public void Hide() {
        // Only clears Show when showing, so repeated Hide calls change nothing.
        if (showing) {
            anim.SetBool("Show", false);
            showing = false;
        }
    }

    public static MapTrophyDisplay SetNewTrophyDisplay( LevelMarker _levelMarker) {
        if (Resourse == null) {
            Resourse = Resources.Load<GameObject>("_Prefabs/Map/MapTrophyDisplay");
            KEY.Init();
        }
        // Parents under the marker without keeping world position, then zeroes the local position
        // so the display sits on the marker.
        GameObject newTrophyDisplay = Instantiate(Resourse, _levelMarker.transform, false);
        newTrophyDisplay.transform.localPosition = Vector3.zero;
        MapTrophyDisplay newTrophyScript =  newTrophyDisplay.GetComponent<MapTrophyDisplay>();
        newTrophyScript.levelMarker = _levelMarker;
        newTrophyScript.Setup();
        return newTrophyScript;
    }
} //MapTrophyDisplay

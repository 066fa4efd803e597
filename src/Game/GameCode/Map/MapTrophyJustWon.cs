/*
 * Shows or hides pairs of trophy sprites according to which trophies the game controller marks as
 * newly won.
 */
using UnityEngine;
using TMPro;

public class MapTrophyJustWon : MonoBehaviour
{
    public SpriteRenderer[] sprites;
	// Use this for initialization
	void Start () 
    {
        bool p;
        SpriteRenderer sr;
        // Sprites come in pairs: 0–1 shots taken, 2–3 time, 4–5 all potted and 6–7 no foul. The
        // array therefore needs at least eight entries or this throws.
        sr = sprites[0];
        p = GameController.Instance.newShotsTakenTrophy != LevelSaveData.TrophyState.None;
        sprites[1].enabled = p;
        sr.enabled = p;

        sr = sprites[2];
        p = GameController.Instance.newTimeTrophy != LevelSaveData.TrophyState.None;
        sprites[3].enabled = p;
        sr.enabled = p;

        sr = sprites[4];
        p = GameController.Instance.newAllPottedTrophy != LevelSaveData.TrophyState.None;
        sprites[5].enabled = p;
        sr.enabled = p;

        sr = sprites[6];
        p = GameController.Instance.newNoFoul!= LevelSaveData.TrophyState.None;
        sprites[7].enabled = p;
        sr.enabled = p;
	}
	
	// Update is called once per frame
	void Update () 
    {
	
	}
}

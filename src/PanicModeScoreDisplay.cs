/*
 * Fills four text fields once at start: the best level counts from the save data and the last
 * run's level counts from endless mode, each with and without chalk. Nothing updates them
 * afterwards.
 */
using UnityEngine;
using EndlessMode;
using TMPro;

using UnityEngine.SceneManagement;
public class PanicModeScoreDisplay : MonoBehaviour {
    public TextMeshPro currentScoreText;
    public TextMeshPro currentScoreChalkText;
    public TextMeshPro bestScoreText;
    public TextMeshPro bestScoreChalkText;
    // Use this for initialization
    void Start () {
        bestScoreText.text = GameController.Instance.saveData.panicModeBestLevel + "";
        bestScoreChalkText.text = GameController.Instance.saveData.panicModeBestLevelWithChalk + "";

        // LastLevelsPlayed and LastLevelsPlayedChalk are static members read from the EndlessMode
        // class, not from a live instance.
        currentScoreText.text = EndlessMode.EndlessMode.LastLevelsPlayed + "";
        currentScoreChalkText.text = EndlessMode.EndlessMode.LastLevelsPlayedChalk + "";
    }
	
	// Update is called once per frame
	void Update () {
		
	}
}

/*
 * Shows the endless-mode stats between levels and advances when the first player presses any of
 * five buttons. Start launches ShowScores, which reveals one stat every 0.3 seconds. Update
 * ignores input until that coroutine has passed its first wait and opened the input gate.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class EndlessIntermissionUI : MonoBehaviour
{
    public Text LevelReached;
    public Text BallsPotted;
    public Text MaxCombo;
    public Text PlayerPotted;

    PoolPanicPlayer player;
    bool inputAllowed;

    // Use this for initialization
    void Start()
    {
        player = PoolPanicPlayerManager.Instance.GetPlayer(0);
        StartCoroutine(ShowScores());

        // StartCoroutine runs ShowScores only up to its first wait, so this reset happens before
        // any stat is read from EndlessMode.
        GameController.ResetGameItems();
        
    }

    IEnumerator ShowScores()
    {
        // Input is blocked for the first 0.3 seconds, then allowed again before any stat appears,
        // so the player can advance while the stats are still being revealed.
        inputAllowed = false;
        yield return new WaitForSeconds(0.3f);
        inputAllowed = true;

        EndlessMode.EndlessMode endlessMode = EndlessMode.EndlessMode.EndlessInstance;

        LevelReached.text = endlessMode.LevelsPlayed.ToString();
        yield return new WaitForSeconds(0.3f);
        BallsPotted.text = endlessMode.TotalBallsPotted.ToString();
        yield return new WaitForSeconds(0.3f);
        MaxCombo.text = endlessMode.MaxComboForAct.ToString();
        yield return new WaitForSeconds(0.3f);
        PlayerPotted.text = endlessMode.TotalSelfPots.ToString();

        yield return new WaitForSeconds(0.3f);
    }

    // Update is called once per frame
    void Update()
    {
        if (inputAllowed)
        {
            if (player.Input.GetOKButton(false) ||
               player.Input.GetCancel() ||
               player.Input.GetMenu() ||
               player.Input.GetSelect() ||
               player.Input.GetJump())
            {
                EndlessMode.EndlessMode.EndlessInstance.GoNext();
            }
        }
    }
}

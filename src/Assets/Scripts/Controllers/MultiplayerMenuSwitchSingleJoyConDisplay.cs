/*
 * Drives a per-player Joy-Con control prompt for the multiplayer menu. Awake defaults to the
 * horizontal, left-side layout and hides the object, so Start and its one-frame-delayed controller
 * check run only after something activates it. From then on, Update re-runs
 * UpdateAfterControllerChange whenever the player manager's player for playerIndex differs from
 * the cached player.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using InControl;

public class MultiplayerMenuSwitchSingleJoyConDisplay : MonoBehaviour
{
    public int playerIndex;
    public Animator anim;
    public ControlSchemeMiniText miniControlText;

    bool stickReleased = true;
    bool stickPressed = true;
    bool left;
    bool horizontal;
    PoolPanicPlayer player;
    PoolPanicInputInControlController inControlController;

    /// <summary>
    /// Same value as IsVisible(), exposed as an internal property.
    /// </summary>
    internal bool isThisVisible
    {
        get
        {
            return isVisible;
        }
    }

    bool isVisible;

    // Use this for initialization
    void Awake ()
    {
        if (anim == null)
        {
            anim = GetComponent<Animator>();
        }
        left = true;
        horizontal = true;

        // An inactive object gets no Start or Update calls, so nothing below runs until it is
        // enabled.
        gameObject.SetActive(false);
    }

    void Start()
    {
        StartCoroutine(InitialCheck());
    }

    IEnumerator InitialCheck()
    {
        // Waits one frame so starting controllers are assigned before the first check.
        yield return null; // wait for starting controllers to control
        UpdateAfterControllerChange();
    }

    // Update is called once per frame
    void Update ()
    {
        if (player != PoolPanicPlayerManager.Instance.GetPlayer(playerIndex))
        {
            UpdateAfterControllerChange();
        }
    }

    public bool IsVisible()
    {
        return isVisible;
    }

    public void UpdateAfterControllerChange(bool forceDisconnect = false)
    {
    }

    void Toggle()
    {
    }

    /// <summary>
    /// Picks three prompt keys from the two flags. For example, horizontal true and left false
    /// gives Aim_0, Run_Single and switch_sr_0.
    /// </summary>
    void UpdateMiniControlText()
    {
        if (miniControlText != null)
        {
            if (horizontal)
            {
                if (left)
                {
                    miniControlText.UpdateText("buttonPrompts_Run_0", "buttonPrompts_Run_Single", "buttonPrompts_switch_sr_0");
                }
                else
                {
                    miniControlText.UpdateText("buttonPrompts_Aim_0", "buttonPrompts_Run_Single", "buttonPrompts_switch_sr_0");
                }
            }
            else
            {
                if (left)
                {
                    miniControlText.UpdateText("buttonPrompts_Run_0", "buttonPrompts_Run_Single", "buttonPrompts_switch_zl_0");
                }
                else
                {
                    miniControlText.UpdateText("buttonPrompts_Aim_0", "buttonPrompts_Run_Single", "buttonPrompts_ShotHard_0");
                }
            }
        }
    }
}

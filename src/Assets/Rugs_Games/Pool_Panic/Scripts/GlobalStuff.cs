/*
 * Holds settings shared across the game: a scene enum, map scale, main map name, colours,
 * controller dead zones and per-player aim inversion. The inversion properties store the flag and
 * also push it onto the matching live WhiteBallController, so a change applies at once.
 */
using UnityEngine;
using InControl;

public class GlobalStuff : MonoBehaviour
{
    public enum Levels { GlobalManagerLoader, MenuMain, Endless, Multiplayer, EndScreens, LevelUpSkyDive = 147, World1 = 148}

    public const float MAP_TO_SCENE_SCALE = 0.3f;

    public static string MAIN_MAP = "MapFullTest 2";

    public static Color ColorBrightMuscle = new Color(0, 192f / 255f, 1);
    /// <summary>
    /// Index order is gold, silver, bronze, then fail; the fail colour is partly transparent at
    /// alpha 0.6.
    /// </summary>
    public static Color[] medalColors = new Color[4] { new Color(210f/255f, 141f/255f, 7f/255f, 1f), new Color(0.6f, 0.6f, 0.6f, 1), new Color(167f/255f, 64f/255f, 12f/255f, 1), new Color(1, 25f/255f, 35f/255f, 0.6f)}; //gold, silver, bronze, fail

    public static float ControllerDeadZoneActive = 0.05f;
    public static float ControllerDeadZoneInActive = 0.1f;

    static bool invertAimingP1 = true;
    static bool invertAimingP2 = true;
    public static InputDevice controller1;

    public static bool InvertAimingP1
    {
        get
        {
            return invertAimingP1;
        }
        set
        {
            invertAimingP1 = value;
            // With no live P1 controller only the static flag changes, and later reads of the
            // property still return it.
            if(WhiteBallController.P1 != null)
                WhiteBallController.P1.invertAiming = value;
        }
    }
    public static bool InvertAimingP2
    {
        get
        {
            return invertAimingP2;
        }
        set
        {
            invertAimingP2 = value;
            if(WhiteBallController.P2 != null)
                WhiteBallController.P2.invertAiming = value;
        }
    }

    void Awake()
    {
    }
}

/*
 * Caches Animator parameter hashes and physics layer indices in static fields so other code can
 * use a field instead of a string lookup. Init fills them all in one pass. Until Init runs, every
 * field reads 0 except Speed, which starts at -1 and also serves as the not-yet-initialised
 * marker.
 */
using UnityEngine;

public class KEY {
  /// <summary>
  /// -1 means Init has not run yet; Init replaces it with a hash, so later Init calls skip all
  /// lookups.
  /// </summary>
  public static int Speed = -1;  //动作速度
  public static int Standing;
  public static int BallState;
  public static int RollEnd;
  public static int PowerSlam;
  public static int RollStart;
  public static int Roll;
  public static int Run;
  public static int Hide;
  public static int Ski;
  public static int FaceDir;
  public static int RollTrigger;
  public static int Squat;
  public static int BallType;
  public static int IsInAir;
  public static int Talk;
  public static int Eat;
  public static int Sitting;
  public static int Scared;
  public static int ScaredLoop;
  public static int Idle;
  public static int IdleAnim;
  public static int Jump;
  public static int HoldRoll;
  public static int _TintColor;
  public static int Happy;
  public static int Sad;
  public static int TrophyCount;

  /// <summary>
  /// Layer indices filled by Init through LayerMask.NameToLayer; a name not defined in the
  /// project's layer settings gives -1.
  /// </summary>
  public static int LAYER_BALL;
  public static int LAYER_DEFAULT;
  public static int LAYER_IGNORE_BALL;
  public static int LAYER_IGNORE_RAYCAST;
  public static int LAYER_IGNORE_SELF;
  public static int LAYER_BALL_IGNORE_SPECIAL_ITEM;
  public static int LAYER_SPECIAL_ITEM;
  public static int LAYER_SPECIAL_ITEM_ONLY;
  public static int LAYER_FLOOR_ONLY;
  public static int LAYER_FLOOR;
  public static int LAYER_HOLES;
  public static int LAYER_CUSHION;
  public static int LAYER_BALL_ONLY;
  public static int LAYER_IGNORE_FLOOR_CUSHIONS_BALLS;
  public static int LAYER_MIDSCENE_STATIC_ONLY;
  /// <summary>
  /// Call this before reading any field here; after the first call, later calls return at once
  /// because Speed no longer holds -1.
  /// </summary>
  public static void Init() {
    if (Speed == -1)
    {
      // StringToHash gives the same int for the same name on every call, so these values can be
      // passed to Animator setters such as SetFloat in place of the names.
      Speed = Animator.StringToHash("Speed");
      Standing = Animator.StringToHash("Standing");
      BallState = Animator.StringToHash("BallState");
      RollEnd = Animator.StringToHash("RollEnd");
      PowerSlam = Animator.StringToHash("PowerSlam");
      RollStart = Animator.StringToHash("RollStart");
      Roll = Animator.StringToHash("Roll");
      Run = Animator.StringToHash("Run");
      FaceDir = Animator.StringToHash("FaceDir");
      RollTrigger = Animator.StringToHash("RollTrigger");
      Hide = Animator.StringToHash("Hide");
      Squat = Animator.StringToHash("Squat");
      Ski = Animator.StringToHash("Ski");
      BallType = Animator.StringToHash("BallType");
      IsInAir = Animator.StringToHash("IsInAir");
      Talk = Animator.StringToHash("Talk");
      Eat = Animator.StringToHash("Eat");
      Sitting = Animator.StringToHash("Sitting");
      Scared = Animator.StringToHash("Scared");
      ScaredLoop = Animator.StringToHash("ScaredLoop");
      Idle = Animator.StringToHash("Idle");
      Jump = Animator.StringToHash("Jump");
      IdleAnim = Animator.StringToHash("IdleAnim");
      HoldRoll = Animator.StringToHash("HoldRoll");
      Happy = Animator.StringToHash("Happy");
      Sad = Animator.StringToHash("Sad");
      _TintColor = Animator.StringToHash("_TintColor");
      TrophyCount = Animator.StringToHash("TrophyCount");

      // Names must match the layer settings exactly, including spaces, as in "Ignore Raycast".
      LAYER_BALL = LayerMask.NameToLayer("Ball");
      LAYER_IGNORE_BALL = LayerMask.NameToLayer("IgnoreBall");
      LAYER_IGNORE_SELF = LayerMask.NameToLayer("IgnoreSelf");
      LAYER_BALL_IGNORE_SPECIAL_ITEM = LayerMask.NameToLayer("BallIgnoreSpecialItem");
      LAYER_SPECIAL_ITEM = LayerMask.NameToLayer("SpecialItem");
      LAYER_SPECIAL_ITEM_ONLY = LayerMask.NameToLayer("SpecialItemOnly");
      LAYER_DEFAULT = LayerMask.NameToLayer("Default");
      LAYER_FLOOR_ONLY = LayerMask.NameToLayer("FloorOnly");
      LAYER_FLOOR = LayerMask.NameToLayer("Floor");
      LAYER_HOLES = LayerMask.NameToLayer("Holes");
      LAYER_CUSHION = LayerMask.NameToLayer("Cushion");
      LAYER_BALL_ONLY = LayerMask.NameToLayer("BallOnly");
      LAYER_IGNORE_RAYCAST = LayerMask.NameToLayer("Ignore Raycast");
      // This field is read from the layer named "IgnoreFloorAndBalls", so the field name and the
      // layer name differ.
      LAYER_IGNORE_FLOOR_CUSHIONS_BALLS = LayerMask.NameToLayer("IgnoreFloorAndBalls");
      LAYER_MIDSCENE_STATIC_ONLY = LayerMask.NameToLayer("MidSceneStaticOnly");
    }
  }
}

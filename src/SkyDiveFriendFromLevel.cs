/*
 * Decides at Start whether a sky-dive friend stays in the scene, based on what the last played
 * level reported to GameController. Each type has its own condition. When that condition holds,
 * inGame is cleared, the object stays active and each listed renderer gets stencilValue written to
 * _StencilVal. Otherwise the whole object is deactivated.
 */
using UnityEngine;

public class SkyDiveFriendFromLevel : ComponentWithLevelAndArea
{
    public enum SkyDiveFriendType
    {
        Survivor,
        Robbers,
        Eyeball,
        Chalky,
    }
    public SkyDiveFriendType myType;

    public Renderer[] materialsToSetStencilValue;
    public int stencilValue = 2;

    // Use this for initialization
    void Start()
    {
        bool inGame = true;
        if (myType == SkyDiveFriendType.Survivor)
        {
            // The two ranges compare enum values, so any MapBlockerNames member declared between
            // HM_SB_1 and HM_SB_7, or between HM_SB_8 and HM_SB_13, counts as a match.
            if (GameController.Instance.mapBlockerFoundFromPotLastLevel >= PoolPanicSaveData.MapBlockerNames.HM_SB_1 && GameController.Instance.mapBlockerFoundFromPotLastLevel <= PoolPanicSaveData.MapBlockerNames.HM_SB_7 ||
                GameController.Instance.mapBlockerFoundFromPotLastLevel >= PoolPanicSaveData.MapBlockerNames.HM_SB_8 && GameController.Instance.mapBlockerFoundFromPotLastLevel <= PoolPanicSaveData.MapBlockerNames.HM_SB_13)
            {
                inGame = false;
            }
        }
        else if (myType == SkyDiveFriendType.Robbers)
        {

            // levelIndex and areaIndex come from ComponentWithLevelAndArea, so the robbers stay
            // only when the level just completed is the one this component is set to.
            if (GameController.Instance.completedLastLevel && GameController.Instance.LastPlayedLevel == levelIndex && GameController.Instance.LastPlayedArea == areaIndex)
            {
                inGame = false;
            }
        }
        else if (myType == SkyDiveFriendType.Eyeball)
        {
            if (GameController.Instance.mapBlockerFoundFromPotLastLevel == PoolPanicSaveData.MapBlockerNames.EYE)
            {
                inGame = false;
            }
        }
        else if (myType == SkyDiveFriendType.Chalky)
        {
            if (GameController.Instance.completedLastLevel && GameController.Instance.LastPlayedLevel == 0 && GameController.Instance.LastPlayedArea == 0)
            {
                inGame = false;
            }
        }

        // inGame still true means this type's condition did not match, so the friend is hidden.
        if (inGame)
        {
            gameObject.SetActive(false);
        }
        else
        {
            if (materialsToSetStencilValue != null)
            {
                for (int i = 0; i < materialsToSetStencilValue.Length; i++)
                {
                    if (materialsToSetStencilValue[i] != null)
                    {
                        materialsToSetStencilValue[i].material.SetInt("_StencilVal", stencilValue);
                    }
                }
            }
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}

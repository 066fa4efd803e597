/*
 * Lights two child sprites in the owner white ball's identity colour when that owner enters the
 * trigger, and clears them when any other white ball enters. It keeps the last owner contact and
 * an id for it: the network id online, otherwise playerIndex minus one. NetInit registers it with
 * the lobby manager, and NetReset or destruction unregisters it. ushort.MaxValue means no id.
 */
using UnityEngine;
using Rugs.XNet.Utility;

public class LightUpController : MonoBehaviour, INetMessageHandler
{
    public BallPerson ballPersonOwner;
    private BallPerson lastCollideBallPerson;

    private SpriteRenderer runObjSpriteRender;
    private SpriteRenderer runObjSpriteRender2;

    /// <summary>
    /// Only NetInit sets a real id, and the other methods unregister only when it differs from
    /// ushort.MaxValue.
    /// </summary>
    private ushort netObjectId = ushort.MaxValue;
    private ushort lastCollideWhiteBallObjId = ushort.MaxValue;

    public ushort GetLastCollidedWhiteBallObjID()
    {
        return lastCollideWhiteBallObjId;
    }

    private void Start()
    {
        runObjSpriteRender = transform.Find("aimLineEnd").GetComponent<SpriteRenderer>();
        runObjSpriteRender2 = transform.Find("aimLineEnd (1)").GetComponent<SpriteRenderer>();
        // The markers stay invisible until the owner first enters the trigger.
        runObjSpriteRender.color = Color.clear;
        runObjSpriteRender2.color = Color.clear;
    }

    private void OnDestroy()
    {
        if (netObjectId != ushort.MaxValue)
        {
            NetLobbyManager.GetInstance().UnregisterNetObject(netObjectId);
            netObjectId = ushort.MaxValue;
        }
    }

    private void OnTriggerEnter(Collider col)
    {
        BallPerson bp = BallPersonHelpers.GetBallPersonFromCollider(col);
        // Non-white balls and colliders with no BallPerson leave all state unchanged.
        if (bp != null && bp.ballPersonType == BallPerson.BallPersonType.White)
        {
            if (ballPersonOwner == bp)
            {
                runObjSpriteRender.color = bp.GetNetIdentColour();
                runObjSpriteRender2.color = bp.GetNetIdentColour();

                // Offline, a playerIndex of 2 gives an id of 1.
                lastCollideWhiteBallObjId = MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kOnline ? bp.NetGetId() : (ushort)(bp.whiteBallController.playerIndex - 1);
                lastCollideBallPerson = bp;
            }
            else
            {
                // A different white ball switches the light off, even if the owner lit it.
                runObjSpriteRender.color = Color.clear;
                runObjSpriteRender2.color = Color.clear;
                lastCollideWhiteBallObjId = ushort.MaxValue;
                lastCollideBallPerson = null;
            }
        }
    }

    public bool IsLit()
    {
        return lastCollideBallPerson != null;
    }

    public bool ColorMatches(BallPerson bp)
    {
        Color personColor = bp.GetNetIdentColour();
        Color spriteColor = runObjSpriteRender.color;

        // All four channels must match exactly, so the cleared state matches only a fully
        // transparent black colour.
        return (personColor.r == spriteColor.r && personColor.g == spriteColor.g && personColor.b == spriteColor.b && personColor.a == spriteColor.a);
    }

    public void NetInit()
    {
        // A repeat call drops the old registration before taking a new id.
        if (netObjectId != ushort.MaxValue)
        {
            NetReset();
        }

        netObjectId = NetLobbyManager.GetInstance().RegisterNetObject(this);
    }

    public void NetReset()
    {
        if (netObjectId != ushort.MaxValue)
        {
            NetLobbyManager.GetInstance().UnregisterNetObject(netObjectId);
            netObjectId = ushort.MaxValue;
        }
    }

    public void NetUpdate()
    {
    }

    public void NetHandleMsg(ushort pktSequence, NetMessage msg)
    {
    }

    public void NetBuildPkts()
    {
    }

    public ushort NetGetId()
    {
        return netObjectId;
    }
}

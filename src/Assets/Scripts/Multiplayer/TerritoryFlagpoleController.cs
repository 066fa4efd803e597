/*
 * Marks a flagpole as owned by the last white ball person that slammed into it, and tints its
 * white_square sprite in that player's colour. The territory controller reads this owner to score
 * the pole. Online the owner is the ball person's network id; locally it is the zero-based player
 * index. Instances share a static list and can register with the lobby manager as network objects.
 */
using System.Collections.Generic;
using UnityEngine;
using Rugs.XNet.Utility;

public class TerritoryFlagpoleController : MonoBehaviour, INetMessageHandler
{
	static private List<TerritoryFlagpoleController> flagPoles = null;
	private ushort netObjectId = NetworkObjID.NET_ID_NULL;

	private SpriteRenderer runObjSpriteRender;
	private ushort lastCollideWhiteBallObjId = NetworkObjID.NET_ID_NULL;

	public ushort GetLastCollidedWhiteBallObjID()
	{
		return lastCollideWhiteBallObjId;
	}

	void Awake()
	{
		// The first instance creates the shared list, and each instance removes itself in
		// OnDestroy.
		if (flagPoles == null)
		{
			flagPoles = new List<TerritoryFlagpoleController>();
		}
		flagPoles.Add(this);
	}

	void Start()
	{
		Transform objTransform = transform.Find("white_square");
		runObjSpriteRender = objTransform.GetComponent<SpriteRenderer>();
	}

	void OnDestroy()
	{
		// Unregisters only if NetInit gave this pole an id.
		if (netObjectId != NetworkObjID.NET_ID_NULL)
		{
			NetLobbyManager.GetInstance().UnregisterNetObject(netObjectId);
			netObjectId = NetworkObjID.NET_ID_NULL;
		}
		flagPoles.Remove(this);
	}

	void OnCollisionEnter(Collision col)
	{
		var ballPerson = BallPersonHelpers.GetBallPersonFromCollision(col);
		// Only a white ball person that is not standing and passes the speed check at 60 claims
		// the pole. Any other hit leaves both owner and colour unchanged.
		if (ballPerson != null && !ballPerson.isStanding() && ballPerson.isFastEnoughToKnockOver(60f) 
			&& ballPerson.ballPersonType == BallPerson.BallPersonType.White)
		{
			runObjSpriteRender.color = ballPerson.netPlayerColourIdent.color;

			lastCollideWhiteBallObjId = MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kOnline 
				? ballPerson.NetGetId() : (ushort) (ballPerson.whiteBallController.playerIndex - 1);
		}
	}

	#region XNET

	public void NetInit()
	{
		// Calling NetInit again first drops the existing registration, so the pole holds at most
		// one id.
		if (netObjectId != NetworkObjID.NET_ID_NULL)
		{
			NetReset();
		}
		netObjectId = NetLobbyManager.GetInstance().RegisterNetObject(this);
	}
	public void NetReset()
	{
		if (netObjectId != NetworkObjID.NET_ID_NULL)
		{
			NetLobbyManager.GetInstance().UnregisterNetObject(netObjectId);
			netObjectId = NetworkObjID.NET_ID_NULL;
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
	#endregion
}

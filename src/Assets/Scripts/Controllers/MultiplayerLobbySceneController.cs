using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using TMPro;
using Rugs.XNet;
using Rugs.XNet.Utility;
using Rugs;


public class MultiplayerLobbySceneController : NetGameModeController 
{

	// Use this for initialization
	void Start ()
	{
		base.Start ();

		// Add users if necessary.
		if(NetLobbyManager.GetInstance().debugOptions.testLocally)
        {
			NetGameController.GetInstance().AddNewPlayer("Tester", true, null, 0); // Master creates both ball peoples for himself and his friend
			NetGameController.GetInstance().AddNewPlayer("Tester2", false, null, 1); // Master creates both ball peoples for himself and his friend
		}
		else if(NetLobbyManager.GetInstance().debugOptions.testLocally == false && NetLobbyManager.GetInstance().debugOptions.feedbackLoop) // Feedback on network
		{
			NetGameController.GetInstance().AddNewPlayer("Tester2", false, null, 1); // Client creates his friend's ball person
		}
	}
	
	public override void OnBuildSendPackets()
	{
		// Send the ball person(what you are controlling) packet.
		NetGameController.OnlineUserData userData = NetGameController.GetInstance().GetMyUserData();
		if(userData != null)
		{
			if(userData.ballPerson != null)
			{
				// Test locally only for now.
				if(NetLobbyManager.GetInstance().debugOptions.testLocally || NetLobbyManager.GetInstance().debugOptions.feedbackLoop)
				{
					// For testing sending locally. !!!
					DEBUG_CreateBallPersonPacket(userData.ballPerson, NetLobbyManager.GetInstance().GetConnectManagerLocalIndex());
				}
				else
				{
					// Send some ball state to the other user.
					userData.ballPerson.NetBuildPkts();
				}

				// If host, send ball persons for user 2(ai or not) or only user 1 if user 2 is not active and does not exist.
				if(NetLobbyManager.GetInstance().IsHost())
				{
					BallPerson[] activeBalls = (BallPerson[])FindObjectsOfType(typeof(BallPerson));
					foreach(BallPerson ball in activeBalls)
					{
						if(ball.ballPersonType == BallPerson.BallPersonType.White)
						{
							continue;
						}
						
						ball.NetBuildPkts();
					}
				}
			}
		}
	}

	private void DEBUG_CreateBallPersonPacket(BallPerson ballPerson, ushort index)
	{
		// Create a message and assign all of its values.
		BallPersonStateNetMessage ballState = MemoryPoolManager.Alloc<BallPersonStateNetMessage>(ballPeople.First(x => x.NetGetId() != ballPerson.NetGetId()).NetGetId());
		ballState.x = ballPerson.GetX() + 30.0f;   
		ballState.z = ballPerson.GetZ();
		Vector3 veloc = ballPerson.rb.velocity;
		veloc.y = 0;
		ballState.velocMag = veloc.magnitude;

		switch(ballPerson.ballPersonState)
		{
			case BallPerson.BallPersonState.StateWalking:
			default:
				ballState.s = BallPersonStateNetMessage.State.kWalk;
				break;
			case BallPerson.BallPersonState.StateRolling:
				ballState.s = BallPersonStateNetMessage.State.kRoll;
				break;
		}
		
		// Send the message.
		NetLobbyManager.GetInstance().AddPriorityMessage(ballState, PacketPriority.Priority.kVeryHigh);
	}
}

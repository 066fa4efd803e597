using UnityEngine;
using Rugs.XNet.Utility;

public class NetSyncBehaviourAnim : NetSyncBehaviour
{
	public Animator animator = null;

	private ushort lastPktSequence = 0;

	public override void NetHandleMsg(ushort pktSequence, NetMessage msg)
	{
		if (NetLobbyManager.GetInstance().IsClient() && msg is AnimationStateNetMessage)
		{
			if (pktSequence > lastPktSequence)
			{
				lastPktSequence = pktSequence;
				AnimationStateNetMessage animNetMsg = (AnimationStateNetMessage)msg;
				animator.Play(animNetMsg.animHash, 0, animNetMsg.playbackTime);
			}
		}
	}

	public override void NetBuildPkts()
	{ 
		if (NetLobbyManager.GetInstance().IsHost())
		{
			AnimationStateNetMessage animMsg = MemoryPoolManager.Alloc<AnimationStateNetMessage>(this, ushort.MaxValue);
			AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
			animMsg.animHash = stateInfo.shortNameHash;
			animMsg.playbackTime = stateInfo.normalizedTime;
			NetLobbyManager.GetInstance().AddPriorityMessage(animMsg, PacketPriority.Priority.kVeryHigh);
		}
	}

}

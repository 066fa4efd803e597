/*
 * Mirrors an Animator's base-layer state from host to clients: the host's NetBuildPkts sends the
 * current state hash and normalized time, and clients replay them with Animator.Play, skipping
 * packets that are not newer.
 */
using UnityEngine;
using Rugs.XNet.Utility;

public class NetSyncBehaviourAnim : NetSyncBehaviour
{
	public Animator animator = null;

	private ushort lastPktSequence = 0;
	private bool pktSequenceRecvd = false;

	public override void NetHandleMsg(ushort pktSequence, NetMessage msg)
	{
		if (NetLobbyManager.GetInstance().IsClient() && msg is AnimationStateNetMessage)
		{
			// The short cast keeps ordering across ushort wraparound: 1 after 65535 gives 2, so it
			// is accepted, while a repeated or older sequence gives zero or less.
			if (!pktSequenceRecvd || (short)(pktSequence - lastPktSequence) > 0)
			{
				pktSequenceRecvd = true;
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

	public override void NetReset()
	{
		base.NetReset();
		pktSequenceRecvd = false;
	}

}

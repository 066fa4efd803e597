/*
 * Mirrors a target GameObject's transform from host to clients. On each NetBuildPkts the host
 * packs position, rotation and scale into a message. Clients accept only newer sequences, apply
 * rotation and scale at once, and keep a short history of messages in msgBuffer. FixedUpdate turns
 * the buffered positions into an averaged per-sequence step that nudges the object's position.
 */
using UnityEngine;
using Rugs.XNet.Utility;

public class NetSyncBehaviourTransform : NetSyncBehaviour
{
	public bool syncPosition = false;
	public bool syncRotation = false;
	public bool syncScale = false;
	public GameObject gameObjectToSync = null;

	private ushort lastPktSequence = 0;
	private bool pktSequenceRecvd = false;

	private int transformPredictBuffIndex = 0;
	private bool updateStateMsgRecvd = false;

	private const int PREDICT_STATE_SIZE = 5;
	/// <summary>
	/// Awake fills this array and the messages are then reused in turn, so incoming data is copied
	/// into them rather than into new objects per packet.
	/// </summary>
	private TransformNetMessage[] transformNetMessages = new TransformNetMessage[PREDICT_STATE_SIZE];
	private MessageBuffer<TransformNetMessage> msgBuffer = new MessageBuffer<TransformNetMessage>(PREDICT_STATE_SIZE);

	private void Awake()
	{
		for (int i = 0; i < transformNetMessages.Length; ++i)
		{
			transformNetMessages[i] = new TransformNetMessage();
		}
	}

    public override void NetHandleMsg(ushort pktSequence, NetMessage msg)
    {
        if (NetLobbyManager.GetInstance().IsClient() && msg is TransformNetMessage)
        {
            if (!pktSequenceRecvd || (short)(pktSequence - lastPktSequence) > 0)
            {
                pktSequenceRecvd = true;
                lastPktSequence = pktSequence;

                msg.CopyTo(transformNetMessages[transformPredictBuffIndex]);
                msgBuffer.Add(pktSequence, transformNetMessages[transformPredictBuffIndex]);
                // The index wraps modulo five, so the copy stored for an accepted message is
                // overwritten by the fifth accepted message after it.
                transformPredictBuffIndex = (transformPredictBuffIndex + 1) % PREDICT_STATE_SIZE;
                updateStateMsgRecvd = true;

                TransformNetMessage transformNetMsg = (TransformNetMessage)msg;
                if (syncRotation)
                {
                    gameObjectToSync.transform.localEulerAngles = new Vector3(transformNetMsg.rotx, transformNetMsg.roty, transformNetMsg.rotz);
                }

                if (syncScale)
                {
                    gameObjectToSync.transform.localScale = new Vector3(transformNetMsg.scalex, transformNetMsg.scaley, transformNetMsg.scalez);
                }
            }
        }
    }

	public override void NetBuildPkts()
	{
		if (NetLobbyManager.GetInstance().IsHost())
		{
			TransformNetMessage transMsg = MemoryPoolManager.Alloc<TransformNetMessage>(this, ushort.MaxValue);
            transMsg.Set(syncPosition, syncRotation, syncScale, gameObjectToSync);
			NetLobbyManager.GetInstance().AddPriorityMessage(transMsg, PacketPriority.Priority.kVeryHigh);
		}
	}

	public override void NetReset()
	{
		base.NetReset();
		lastPktSequence = 0;
		pktSequenceRecvd = false;
		
		msgBuffer.ClearAll();
	}

	public override void NetUpdate()
	{
		base.NetUpdate();
		// NetUpdate calls msgBuffer.RemoveLast on frames where NetHandleMsg accepted no message,
		// then clears the flag for the next frame.
		if (!updateStateMsgRecvd)
		{
			msgBuffer.RemoveLast();
		}
		updateStateMsgRecvd = false;
	}

	void FixedUpdate()
	{
		// The host also runs the interpolation when the debug feedbackLoop option is set.
		bool doUpdate = NetLobbyManager.GetInstance().IsClient() || NetLobbyManager.GetInstance().debugOptions.feedbackLoop;
		if (doUpdate)
		{
			Vector3 pos = gameObjectToSync.transform.position;
			if (syncPosition || syncRotation || syncScale)
			{
				int msgBuffEntries = msgBuffer.GetNumEntries();
				// At least three entries are needed so that two or more deltas can be averaged;
				// otherwise pos stays the current position and is written back unchanged.
				if (msgBuffEntries > 2)
				{
					pos = Vector3.zero;
					TransformNetMessage msg0 = null;
					TransformNetMessage msg1 = null;

					uint sequence0 = uint.MaxValue;
					uint sequence1 = uint.MaxValue;

					int index = msgBuffer.GetFirstSequenceIndex();
					msgBuffer.GetMessage(index, ref sequence0, ref msg0);
					--msgBuffEntries;
					// Each pass adds the per-sequence change between neighbouring entries; e.g.
					// posx 1.0 at sequence 10 then 2.0 at sequence 12 adds 0.5.
					for (int i = 0; i < msgBuffEntries; ++i)
					{
						index = msgBuffer.GetNextSequence(index);
						msgBuffer.GetMessage(index, ref sequence1, ref msg1);
						if (msg1 == null)
						{
							break;
						}
							
						if (sequence1 - sequence0 != 0)
						{
							uint sequenceInc = sequence1 - sequence0;
							
							if (syncPosition)
							{
								pos.x += (msg1.posx - msg0.posx) / (float)sequenceInc;
								pos.y += (msg1.posy - msg0.posy) / (float)sequenceInc;
								pos.z += (msg1.posz - msg0.posz) / (float)sequenceInc;
							}
						}

						
						msg0 = msg1;
						sequence0 = sequence1;
					}

					if (syncPosition)
					{
						// msgBuffEntries was decremented before the loop and now counts deltas, so
						// three entries give the mean of two per-sequence steps.
						pos.x = msgBuffEntries == 0 || pos.x == 0 ? 0.0f : pos.x / msgBuffEntries;
						pos.y = msgBuffEntries == 0 || pos.y == 0 ? 0.0f : pos.y / msgBuffEntries;
						pos.z = msgBuffEntries == 0 || pos.z == 0 ? 0.0f : pos.z / msgBuffEntries;
						
						// Hack to stop teleport jumps
						if (Mathf.Abs(pos.x) > 15)
						{
							pos.x = Mathf.Sign(pos.x) * 15;
						}
						if (Mathf.Abs(pos.y) > 15)
						{
							pos.y = Mathf.Sign(pos.y) * 15;
						}
						if (Mathf.Abs(pos.z) > 15)
						{
							pos.z = Mathf.Sign(pos.z) * 15;
						}

						// NOTE: This is kind of dodgy to use a fixed update rate value for interpolation when actual snapshot 
						//       update rate may vary...
						pos *= 1.0f / 15.0f;
						// Clamped to 15 and scaled by 1/15, the step moves the object at most one
						// unit per axis each FixedUpdate; an average step of 3 moves it 0.2 from
						// its current position.
						pos += gameObjectToSync.transform.position;
					}
				}
			}

			if (syncPosition)
			{
                gameObjectToSync.transform.position = pos;
			}
		}
	}

}

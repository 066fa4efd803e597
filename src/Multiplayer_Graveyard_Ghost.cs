/*
 * Drives a graveyard ghost that chases the player with the most graves and knocks over any player
 * it touches. The host, or a local game, runs a state machine in which ChangeState only queues
 * nextState and Update applies it after a delay. An online client instead takes position, velocity
 * and state from the host's GraveGhostStateNetMessage, and only moves the ghost and shows or hides
 * its body. Hits are queued as BallPersonHitMessage and, like the ghost state, are sent by the
 * host in NetBuildPkts.
 */
using Rugs.XNet.Utility;
using System.Collections.Generic;
using UnityEngine;

public class Multiplayer_Graveyard_Ghost : MonoBehaviour, INetMessageHandler
{
   public Multiplayer_GraveyardController graveLevelController;

   public float chaseSpeed = 2.0f;

   public float pingSpeed = 5.0f;

   public enum State
   {
      kAppearing,
      kDissappearing,
      kHidden,
      kLooking,
      kAttacking
   }

   State nextState = State.kHidden;
   State state = State.kHidden;
   /// <summary>
   /// ushort.MaxValue means not registered, and NetReset relies on that.
   /// </summary>
   private ushort netObjectId = ushort.MaxValue;
   private float pauseDelay = 0.0f;
   private float stateChangeDelay = 0.0f;
   private float stateChangeDelayNext = 0.0f;
   private Vector3 ghostDirection = Vector3.zero;
   private Vector3 ghostVelocity = Vector3.zero;
   private GameObject ghostBody;

   //sending bucket
   private Queue<BallPersonHitMessage> ballPersonHitMsgBuffer = new Queue<BallPersonHitMessage>(5);

   public void Start()
   {
      // The visible body is the child ghostBall_body; it starts hidden and is toggled by state.
      ghostBody = transform.Find("ghostBall_body").gameObject;
      ghostBody.SetActive(false);
   }

   public void Update()
   {
      // Runs offline, on any client, and on the host only once every player has finished changing
      // level.
      if(!NetLobbyManager.GetInstance().IsOnline() || !NetLobbyManager.GetInstance().IsHost() ||
         (NetLobbyManager.GetInstance().IsHost() && NetLobbyManager.GetInstance().IsChangeLevelFinishedForAll()))
      {
         UpdateCurrentState();
      }
   }

   private void UpdateCurrentState()
   {
      bool isReceiver = (NetLobbyManager.GetInstance().IsOnline() && !NetLobbyManager.GetInstance().IsHost());
      if (isReceiver)
      {
         // Between host messages, clients move the ghost by the last received velocity, and only
         // while it is attacking.
         if (state == State.kAttacking)
         {
            transform.localPosition += ghostVelocity * Time.deltaTime;
         }

         if(state == State.kHidden)
         {
            ghostBody.SetActive(false);
         }
         else
         {
            ghostBody.SetActive(true);
         }
      }
      else
      {
         // A queued state takes effect only after stateChangeDelay counts down, and the countdown
         // runs only while state differs from nextState. On each switch the delay is reset to the
         // value ChangeState chose, which is 3 s for every state. Because the delay starts at 0,
         // the very first change applies on the next frame.
         if (state != nextState)
         {
            stateChangeDelay -= Time.deltaTime;
            if (stateChangeDelay <= 0.0f)
            {
               state = nextState;
               stateChangeDelay = stateChangeDelayNext;
            }
         }
         BallPerson mostGrave = graveLevelController.GetPlayerWithMostGraves();

         // Typical cycle: appearing leads to looking 3 s later, and looking leads to attacking
         // after another 3 s. pauseDelay is reset to 3 on every looking frame, so an attack chases
         // for 3 s before asking to look again. It then keeps chasing through the further 3 s
         // delay, about 6 s in all.
         if (state == State.kHidden)
         {
            if (mostGrave != null)
            {
               ChangeState(State.kAppearing);
            }
         }
         else if (state == State.kAppearing)
         {
            ghostBody.SetActive(true);
            ChangeState(State.kLooking);

         }
         else if (state == State.kLooking)
         {
            if (mostGrave != null)
            {
               pauseDelay = 3.0f;
               ChangeState(State.kAttacking);
            }
            else
            {
               ChangeState(State.kDissappearing);
            }
         }
         else if (state == State.kAttacking)
         {
            if (mostGrave != null)
            {
               // ghostDirection keeps the flat offset to the target for knock-back. ghostVelocity
               // is reduced to this frame's step at chaseSpeed per second, and that step is what
               // NetBuildPkts sends.
               ghostVelocity = mostGrave.GetPosition() - transform.localPosition;
               ghostVelocity.y = 0.0f;
               ghostDirection = ghostVelocity;

               ghostVelocity = ghostVelocity.normalized * chaseSpeed * Time.deltaTime;
               Vector3 lerpPos = ghostVelocity;
               lerpPos += transform.localPosition;
               lerpPos.y = transform.localPosition.y;
               transform.localPosition = lerpPos;

               pauseDelay -= Time.deltaTime;
               if (pauseDelay <= 0.0f)
               {
                  pauseDelay = 0.0f;
                  ChangeState(State.kLooking);
               }
            }
            else
            {
               pauseDelay = 0.0f;
               ChangeState(State.kDissappearing);
            }
         }
         else if (state == State.kDissappearing)
         {
            ghostBody.SetActive(false);
            ChangeState(State.kHidden);
         }
      }
   }

   private void ChangeState(State newState)
   {
      if (nextState != newState)
      {
         nextState = newState;
         switch (newState)
         {
            case State.kAppearing:
               stateChangeDelayNext = 3.0f;
               break;
            case State.kAttacking:
               stateChangeDelayNext = 3.0f;
               break;
            case State.kDissappearing:
               stateChangeDelayNext = 3.0f;
               break;
            case State.kHidden:
               stateChangeDelayNext = 3.0f;
               break;
            case State.kLooking:
               stateChangeDelayNext = 3.0f;
               break;
         }
      }
   }

   void OnTriggerEnter(Collider other)
   {
      // Only a Sphere collider whose parent is tagged Player and carries a BallPerson reacts, and
      // only while the ghost is looking or attacking.
      if(state == State.kAttacking || state == State.kLooking)
      {
         if (other.CompareTag("Sphere"))
         {
            Transform par = other.transform.parent;
            if (par.CompareTag("Player"))
            {
               BallPerson b = (BallPerson)par.GetComponent(typeof(BallPerson));
               if (b != null)
               {
                  b.attemptKnockOver(100.0f, true);
                  b.HoldRollForXSeconds(0.5f);
                  b.rb.velocity = ghostDirection.normalized * pingSpeed;
                  // With the delay zeroed, an attacking ghost turns to looking on the next host
                  // Update instead of waiting out its timer.
                  stateChangeDelay = 0.0f;
                  pauseDelay = 0.0f;
                  ChangeState(State.kLooking);

                  // The hit message carries the ghost's net id and the victim's position and new
                  // velocity. It waits in the queue until NetBuildPkts, which drains it only on
                  // the host.
                  BallPersonHitMessage msg = Rugs.XNet.Utility.MemoryPoolManager.Alloc<BallPersonHitMessage>(b);
                  msg.hitBy = NetGetId();
                  msg.contactX = b.rb.position.x;
                  msg.contactZ = b.rb.position.z;
                  Vector3 vel = b.rb.velocity;
                  msg.vx = vel.x;
                  msg.vz = vel.z;
                  ballPersonHitMsgBuffer.Enqueue(msg);
               }
            }
         }
      }
   }


   //Net Function Calls
   public void NetInit()
   {
      netObjectId = NetLobbyManager.GetInstance().RegisterNetObject(this);
   }

   public void NetReset()
   {
      // Unregisters only when registered, then marks the id unregistered so that repeat calls do
      // nothing.
      if (netObjectId != ushort.MaxValue)
      {
         NetLobbyManager.GetInstance().UnregisterNetObject(netObjectId);
         netObjectId = ushort.MaxValue;
      }
   }

   public void NetUpdate()
   {
   }

   //receiving bucket
   public void NetHandleMsg(ushort pktSequence, Rugs.XNet.Utility.NetMessage msg)
   {
      // Clients take the host's state directly; setting nextState as well means the pending-change
      // check sees no difference.
      if (!NetLobbyManager.GetInstance().IsHost()) //IS Receiving player
      {
         GraveGhostStateNetMessage ggsMsg = (GraveGhostStateNetMessage)msg;
         transform.localPosition = new Vector3(ggsMsg.x, ggsMsg.y, ggsMsg.z);
         ghostVelocity.x = ggsMsg.vx;
         ghostVelocity.y = ggsMsg.vy;
         ghostVelocity.z = ggsMsg.vz;
         ChangeState(ggsMsg.s);
         state = ggsMsg.s;
      }
   }

   //sending bucket
   public void NetBuildPkts()
   {
      if (NetLobbyManager.GetInstance().IsHost())
      {
         // Queued hits are sent ahead of the ghost state message, both at very high priority.
         while (ballPersonHitMsgBuffer.Count > 0)
         {
            NetLobbyManager.GetInstance().AddPriorityMessage(ballPersonHitMsgBuffer.Dequeue(), PacketPriority.Priority.kVeryHigh);
         }

         GraveGhostStateNetMessage msg = MemoryPoolManager.Alloc<GraveGhostStateNetMessage>(this);
         Vector3 pos3 = transform.localPosition;
         msg.x = pos3.x;
         msg.y = pos3.y;
         msg.z = pos3.z;
         msg.vx = ghostVelocity.x;
         msg.vy = ghostVelocity.y;
         msg.vz = ghostVelocity.z;
         msg.s = state;
         NetLobbyManager.GetInstance().AddPriorityMessage(msg, PacketPriority.Priority.kVeryHigh);
      }
   }

   public ushort NetGetId()
   {
      return netObjectId;
   }
}

/*
 * Gives a worn knight hat a shield bash followed by a weapon swing that scatters nearby balls.
 * Each instance joins a static list that GetClostestUnWorn searches, and leaves it in OnDestroy.
 * HatOn and HatOff, hooked to the BallHat events, turn the collider on and off and stop it from
 * hitting its own wearer's sphere. OnCollisionEnter, allowed once a second has passed since the
 * last bash or since the hat went on, slows the struck ball, starts a Swing on animator layer 1
 * and sets smashBallsCountDown to 0.5. Update then fires the smash when the swing passes 55% or
 * the countdown runs out.
 */
using UnityEngine;
using Rugs;

public class hatKnight : MonoBehaviour
{
    /// <summary>
    /// Created on the first Start and set back to null when its last member is destroyed.
    /// </summary>
    static System.Collections.Generic.List<hatKnight> KnightHats = null;

    BallHat hat;
    Collider mycollider;
    float smashBallsCountDown;
    Vector3 tv;

    float timeSinceCollide = 2;

    private void Start()
    {
        if (KnightHats == null)
            KnightHats = new System.Collections.Generic.List<hatKnight>();
        KnightHats.Add(this);
        hat = GetComponentInParent<BallHat>();
        hat.NotifyHatOn += HatOn;
        hat.NotifyHatOff += HatOff;
        mycollider = GetComponent<Collider>();
        timeSinceCollide = 2;
    }

    static public hatKnight GetClostestUnWorn( Vector3 pos )
    {
        if (KnightHats == null || KnightHats.Count == 0)
            return null;
        hatKnight bestHat = null;
        // The distances are squared, so hats farther than 1000 units in XZ are never returned.
        float bestDist = 1000000;
        for (int i = 0; i < KnightHats.Count; i++)
        {
            hatKnight kk = KnightHats[i];
            if (kk.hat.wearer != null)
                continue;
            float d = PridedexUtils.Vector3XZSqrDistance(pos, kk.transform.position);
            if (d<bestDist)
            {
                bestDist = d;
                bestHat = kk;
            }
        }
        return bestHat;
    }

    void Update()
    {
        if ( hat.wearer == null)
        {
            smashBallsCountDown = -1;
            // Held at zero while unworn and reset in HatOn, so a bash can only happen a second
            // after the hat goes on.
            timeSinceCollide = 0;
        }
        else if (smashBallsCountDown > 0)
        {
            smashBallsCountDown -= Time.deltaTime;
            AnimatorStateInfo asf = hat.anim.GetCurrentAnimatorStateInfo(1);
            // Whichever comes first triggers the smash: the Swing state passing 0.55 of its
            // length, or the 0.5-second countdown reaching zero.
            if ((asf.normalizedTime > 0.55f && asf.IsName("Swing")) || smashBallsCountDown <= 0)
            {
                // Setting zero stops Update from smashing again until the next bash sets 0.5.
                smashBallsCountDown = 0;
                // Non-knight wearers release the facing hold set during the bash, while knights
                // keep theirs.
                if (hat.wearer.ballPersonType != BallPerson.BallPersonType.Knight)
                    hat.wearer.holdFacingAngle = false;
                System.Collections.Generic.List<BallPerson> balls = BallPerson.GetBallsWithinRadius(transform.position, 12, BallPerson.BallPersonType.Count, BallPerson.BallPersonType.Count, hat.wearer, null);
                for (int i = 0; i < balls.Count; i++)
                {
                    BallPerson bp = balls[i];
                    // The horse ridden by the wearer is spared.
                    if (bp.ballPersonType == BallPerson.BallPersonType.Horse && bp.GetBehaviourByType<BallBehaviourHorse>().rider == hat.wearer)
                        continue;
                    
                    // The horizontal unit direction away from the hat, so with VelocityChange each
                    // ball gains 80 units per second outward whatever its mass.
                    tv= (bp.GetPosition()-transform.position);
                    tv.y = 0;
                    tv.Normalize();
                    bp.KnockOver();
                    bp.HoldRollForXSeconds(0.4f);
                    bp.rb.AddForce(tv*80,ForceMode.VelocityChange);
                    if (bp.playerControlled)
                    {
                        bp.whiteBallController.Vibrate(0.4f, 0.4f, 0.1f, 0.98f);
                        CameraManager.instance.ApplyScreenShake(3);
                        SFXController.Play("KNIGHT_WEAPON_HIT_PLAYER", bp.audioSource);
                        // Players lose a sock only in StoryMode.
                        if (LevelController.instance.Mode is StoryMode)
                            bp.whiteBallController.LoseSock();
                    }
                    else if (bp.ballPersonType == BallPerson.BallPersonType.Knight)
                    {
                        SFXController.Play("KNIGHT_WEAPON_HIT_KNIGHT", bp.audioSource);
                        var bbk = bp.GetBehaviourByType<BallBehaviourKnight>();
                        if (bbk != null)
                            bbk.BashKnight();
                    }
                    else
                    {
                        SFXController.Play("KNIGHT_WEAPON_HIT_BALL", bp.audioSource);
                    }
                }
            }
        }
        else
            timeSinceCollide += Time.deltaTime;
    }

    void HatOn()
    {
        Physics.IgnoreCollision(mycollider, hat.wearer.sphere.sphereCollider);
        mycollider.enabled = true;
        timeSinceCollide = 0;

        if ( hat.wearer.playerControlled )
            this.gameObject.layer = KEY.LAYER_IGNORE_RAYCAST;
    }

    void HatOff()
    {
        // Reads wearer, so it depends on wearer still being set when the off event fires.
        if (hat.wearer.ballPersonType != BallPerson.BallPersonType.Knight )
            hat.wearer.holdFacingAngle = false;
        if (hat.wearer.playerControlled )
            this.gameObject.layer = KEY.LAYER_BALL_ONLY;
        Physics.IgnoreCollision(mycollider, hat.wearer.sphere.sphereCollider,false);
        mycollider.enabled = false;
    }

    void OnCollisionEnter(Collision col)
    {
        if (hat == null || hat.wearer == null || timeSinceCollide<1)
            return;
        BallPerson bp = BallPersonHelpers.GetBallPersonFromCollision(col);
        if (bp == hat.wearer)
            return;
        if (bp != null)
        {
            // The bash is skipped only when both balls are knights and the struck one is standing.
            if ( !bp.isStanding() || bp.ballPersonType!= BallPerson.BallPersonType.Knight || hat.wearer.ballPersonType!= BallPerson.BallPersonType.Knight )
            {
                if (bp.ballPersonType == BallPerson.BallPersonType.Horse && bp.GetBehaviourByType<BallBehaviourHorse>().rider == hat.wearer)
                {
                    // The ridden horse is ignored for good, not just for this contact.
                    Physics.IgnoreCollision(bp.sphere.sphereCollider, mycollider);
                    return;
                }
                timeSinceCollide = 0;
                smashBallsCountDown = 0.5f;
                // The struck ball keeps a tenth of its velocity before the hard or light bash is
                // chosen.
                bp.rb.velocity *= 0.1f;
                if (bp.isFastEnoughToKnockOver(60))
                {
                    SFXController.Play("KNIGHT_SHIELD_BASH_HARD", bp.audioSource);
                    bp.rb.AddForce(Vector3.up * 1000);
                    if ( bp.playerControlled )
                        bp.whiteBallController.Vibrate(0.2f, 0.2f, 0.1f, 0.98f);
                    hat.anim.Play("Swing", 1);
                    SFXController.Play("KNIGHT_WEAPON_BUMP_AND_SWING", hat.wearer.audioSource);
                }
                else
                {
                    SFXController.Play("KNIGHT_SHIELD_BASH_LIGHT", bp.audioSource);
                    if (bp.playerControlled)
                    {
                        // Player hits start the swing at 0.377 of its length, skipping the bump
                        // part.
                        hat.anim.Play("Swing", 1, 0.377f);
                        SFXController.Play("KNIGHT_WEAPON_SWING", hat.wearer.audioSource);
                    }
                    else
                    {
                        hat.anim.Play("Swing", 1);
                        SFXController.Play("KNIGHT_WEAPON_BUMP_AND_SWING", hat.wearer.audioSource);
                    }
                }
                hat.wearer.holdFacingAngle = true;
            }
        }
    }

    private void OnDestroy()
    {
        if (hat != null)
        {
            hat.NotifyHatOn -= HatOn;
            hat.NotifyHatOff -= HatOff;
        }
        if (KnightHats != null)
        {
            KnightHats.Remove(this);
            if (KnightHats.Count == 0)
                KnightHats = null;
        }
    }
}

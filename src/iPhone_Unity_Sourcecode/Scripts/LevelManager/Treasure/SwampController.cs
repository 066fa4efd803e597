/*
 * Holds swamp state for one object that is either a BallPerson or a Sinkable. Each method checks
 * ball first and falls back to the sinkable, so position, ground and sinking logic work for either
 * kind.
 */
using UnityEngine;

public class BallInSwamp {
    public enum SwampStates {
        NotIn,
        InShallow,
        InDeep,
    }

    public BallPerson ball;
    public Sinkable sinkable;
    public float TimeInSwamp;
    public ParticleSystem RippleParticles;
    public ParticleSystem DarkRippleParticles;
    public AudioSource audioSource;
    public ParticleSystem Splash;
    public bool WasInSwamp;
    public bool WasRolling;
    public SwampStates SwampState;

    public GameObject CoverSprite;

    /// <summary>
    /// Returns Vector3.zero when neither ball nor sinkable is set.
    /// </summary>
    public Vector3 GetPosition() {
        if (ball != null) {
            return ball.GetPosition();
        } else if (sinkable != null) {
            return sinkable.transform.position;
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Height must lie strictly between 0 and 4, so y 4 counts as off the ground; a ball must also
    /// be on a table.
    /// </summary>
    public bool IsOnGround() {
        if (ball != null) {
            return ball.isOnTable() && ball.GetPosition().y > 0 && ball.GetPosition().y < 4;
        } else if (sinkable != null) {
            return sinkable.transform.position.y > 0 && sinkable.transform.position.y < 4;
        }

        return false;
    }

    /// <summary>
    /// Amount 1.5 gives offset (0, -1.5, 0), passed to the sprite-offset setter of whichever object
    /// is set.
    /// </summary>
    public void Sink(float amount) {
        Vector3 offset = Vector3.down * amount;

        if (ball != null) {
            ball.SetExtraSpriteContainerOffset(offset);
        } else if (sinkable != null) {
            sinkable.SetSpriteOffset(offset);
        }
    }
}

/*
 * Holds the planned targets of a tactical shot chain and removes a ball from it: every target
 * involving the ball is dropped with its bounce marker, then links from the remaining targets to
 * dropped ones are cleared.
 */
using System.Collections.Generic;
using UnityEngine;

// the planned shot chain while tactical mode is open
public class TacticalMode : MonoBehaviour
{
    public static TacticalMode instance;

    public List<TacticalModeTarget> targets = new List<TacticalModeTarget>();

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public void RemoveFromTactic(BallPerson ballPerson)
    {
        List<TacticalModeTarget> removed = new List<TacticalModeTarget>();
        // Walks backwards so RemoveAt does not shift targets not yet checked.
        for (int i = targets.Count - 1; i >= 0; i--)
        {
            TacticalModeTarget target = targets[i];
            if (target.currentBall == ballPerson || target.collidedWithBall == ballPerson)
            {
                if (target.bounceMarker != null)
                {
                    Destroy(target.bounceMarker);
                }
                removed.Add(target);
                targets.RemoveAt(i);
            }
        }

        // A second pass is needed because a remaining target may point at a dropped one anywhere
        // in the list; the chosen flags are reset along with the cleared links.
        for (int i = 0; i < targets.Count; i++)
        {
            TacticalModeTarget target = targets[i];
            if (removed.Contains(target.targetBallNext))
            {
                target.targetBallNext = null;
                target.targetChosen = false;
            }
            if (removed.Contains(target.bounceNext))
            {
                target.bounceNext = null;
                target.bounceChosen = false;
            }
            if (removed.Contains(target.parent))
            {
                target.parent = null;
            }
        }
    }
}

/*
 * Base for level rule sets: every hook is a no-op and TakeLife reports true, so a subclass
 * overrides only the events it handles. Awake stores the active mode in the static instance.
 */
using UnityEngine;

public class LevelMode : MonoBehaviour
{
    public static LevelMode instance;

    public bool createModeCanvas = true;

    protected virtual void Awake()
    {
        instance = this;
    }

    protected virtual void OnDestroy()
    {
        // Clear only if this object is still registered, so destroying an older mode never wipes a
        // newer one that has already replaced it.
        if (instance == this)
        {
            instance = null;
        }
    }

    public virtual bool TakeLife(WhiteBallController ball = null)
    {
        return true;
    }

    public virtual void AddLife(WhiteBallController ball = null) { }
    public virtual void OnBallPotted(BallPerson ball, TablePoly.TableHole pocket) { }
    public virtual void OnWhiteBallPotted(WhiteBallController ball, TablePoly.TableHole pocket) { }
    public virtual void OnBlackBallPotted(BallPerson ball, TablePoly.TableHole pocket) { }
    public virtual void OnBlackBallRessurected() { }
    public virtual void OnBlackMagic() { }
    public virtual void OnBlackMagicRemoved() { }
    public virtual void OnBallResurrected(BallPerson ball) { }
    public virtual void OnWhiteBallExit(WhiteBallController ball) { }
    public virtual void EndLevel(bool success) { }
}

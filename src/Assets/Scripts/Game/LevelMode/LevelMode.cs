using UnityEngine;

/*
* handles the relationship between levels and players - number of lives per player, end screens when both players died etc
*/
public class ModeBridge : MonoBehaviour
{
	public virtual void OnWhiteBallPotted(WhiteBallController ball, TablePoly.TableHole pocket)
	{
	}

	public virtual void EndLevel(bool success)
	{
	}

	public virtual void OnBallPotted (BallPerson ballPerson, TablePoly.TableHole pocket)
	{
	}

	public virtual void OnBallResurrected (BallPerson ball)
	{
	}

	public virtual void OnBlackBallPotted (BallPerson ballPerson, TablePoly.TableHole pocket)
	{
	}

	public virtual void AddLife(WhiteBallController ball)
	{
	}

	public virtual bool TakeLife(WhiteBallController ball)
	{
		return false;
	}

	public virtual void OnWhiteBallExit(WhiteBallController ball)
	{
	}

	public virtual void OnBlackBallRessurected()
	{
	}

	public virtual void UpdateBlackBallActivate(BallPerson bp, bool activate)
	{
	}
}

/*
 * A ball passes only if it is in each non-empty include list (by instance or by type) and in no
 * non-empty exclude list. Empty lists impose nothing, so a filter with all lists empty allows
 * every ball.
 */
using System;
using UnityEngine;
using Rugs;


public class BallFilter : MonoBehaviour {

	public BallPerson[] OnlyIncludeBalls;

	public BallPerson[] ExcludeBalls;

	public BallPerson.BallPersonType[] OnlyIncludeTypes;

	public BallPerson.BallPersonType[] ExcludeTypes;

	public bool IsAllowed(BallPerson ball)
	{
		if (OnlyIncludeBalls.Length > 0 && Array.IndexOf(OnlyIncludeBalls, ball) < 0)
		{
			return false;
		}

		if (ExcludeBalls.Length > 0 && Array.IndexOf(ExcludeBalls, ball) >= 0)
		{
			return false;
		}

		if (OnlyIncludeTypes.Length > 0 && Array.IndexOf(OnlyIncludeTypes, ball.ballPersonType) < 0)
		{
			return false;
		}

		if (ExcludeTypes.Length > 0 && Array.IndexOf(ExcludeTypes, ball.ballPersonType) >= 0)
		{
			return false;
		}

		return true;
	}
}

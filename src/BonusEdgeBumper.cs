/*
 * Keeps a shared registry of edge bumpers, grouped by groupIndex, and switches each bumper between
 * a lit rail and a solid wall line. Awake adds each instance to the static list and OnDestroy
 * removes it, so the static lookups and setters only see bumpers that are alive. Start applies the
 * serialized type once the object is ready, and later type changes all go through SetType.
 */
using UnityEngine;
using System.Collections.Generic;

public class BonusEdgeBumper : MonoBehaviour 
{
    public RugsPolyLineRail railObject;
    public RugsPolyLine bumperObject;
	public Material goodRailMaterial;
	public Material badRailMaterial;

	public enum BonusBumperTypes
	{
		Points,
		Wall,
		Bin,
		Peg,
		PegOff,
    }

	/// <summary>
	/// Shared by every instance and created by the first Awake; the static helpers index it without
	/// a null check, so at least one bumper must have woken before they are called.
	/// </summary>
	public static List<BonusEdgeBumper> BonusBumperList = null;
	public BonusBumperTypes bumperType;
	public int groupIndex;
    public RugsPolyLine edgeLine;

	void Awake()
    {
		if (BonusBumperList == null)
		{
			BonusBumperList = new List<BonusEdgeBumper>();
		}

		BonusBumperList.Add(this);
    }

	/// <summary>
	/// Scans from the end, so when several bumpers share a group the most recently registered one
	/// is returned; returns null when no bumper has this group.
	/// </summary>
	public static BonusEdgeBumper GetEdgeBumperByIndex(int _index)
	{
		for (int i = BonusBumperList.Count - 1; i >= 0; i--)
		{
			if (BonusBumperList[i].groupIndex == _index)
			{
				return BonusBumperList[i];
			}
		}

		return null;
	}

	public static BonusBumperTypes GetEdgeBumperTypeByIndex(int _index)
	{
		for (int i = BonusBumperList.Count - 1; i >= 0; i--)
		{
			if (BonusBumperList[i].groupIndex == _index)
			{
				return BonusBumperList[i].bumperType;
			}
		}

		// Wall is the fallback type when no registered bumper belongs to the group.
		return BonusEdgeBumper.BonusBumperTypes.Wall;
	}

	/// <summary>
	/// Unlike the getters, this applies the type to every bumper in the group rather than stopping
	/// at the first match.
	/// </summary>
	public static void SetEdgeBumperTypeByIndex(int _index, BonusEdgeBumper.BonusBumperTypes bumperType)
	{
		for (int i = BonusBumperList.Count - 1; i >= 0; i--)
		{
			if (BonusBumperList[i].groupIndex == _index)
			{
				BonusBumperList[i].SetType(bumperType);
			}
		}
	}

	// Use this for initialization
	void Start () 
    {
        KEY.Init();
        SetType(bumperType);
	}

    /// <summary>
    /// Points and Bin both hide the bumper line and show both rail renderers, differing only in
    /// good or bad material; Wall does the reverse. Peg and PegOff change no renderer but are still
    /// stored in bumperType.
    /// </summary>
    public void SetType(BonusBumperTypes newType)
	{
		switch(newType)
		{
		case BonusBumperTypes.Points:
			bumperObject.lineRenderer.enabled = false;
            railObject._lineRenderer2.enabled = true;
            railObject.lineRenderer.enabled = true;
            railObject._lineRenderer2.material = goodRailMaterial;
            railObject.lineRenderer.material = goodRailMaterial;
			break;
		case BonusBumperTypes.Bin:
			bumperObject.lineRenderer.enabled = false;
            railObject._lineRenderer2.enabled = true;
            railObject.lineRenderer.enabled = true;
            railObject._lineRenderer2.material = badRailMaterial;
            railObject.lineRenderer.material = badRailMaterial;
			break;
		case BonusBumperTypes.Wall:
			bumperObject.lineRenderer.enabled = true;
            railObject._lineRenderer2.enabled = false;
            railObject.lineRenderer.enabled = false;
			break;
		}	
		
		bumperType = newType;
	}

	public static void SetBumperTypeByGroupIndex(BonusEdgeBumper.BonusBumperTypes newType, int index)
	{
		for(int i = 0;i < BonusBumperList.Count; i++)
		{
			BonusEdgeBumper bumper = BonusBumperList[i];

			if (bumper.groupIndex == index)
			{
				bumper.SetType(newType);
			}
		}
	}

	void OnDestroy()
	{
		BonusBumperList.Remove(this);
	}

	// Update is called once per frame
	void Update () 
	{
		
	}
}

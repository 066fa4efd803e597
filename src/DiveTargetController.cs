/*
 * Manages three dive targets, each a sprite with an icon and a counter text, that can be assigned
 * a colour, icon and stat or disabled. When a ball leaves the area, its horizontal angle picks a
 * target sector. An enabled target then flashes fully opaque, tints the ball, and increments its
 * counter. Update fades every target back toward 70% opacity. Start must run before any other
 * call, since it builds the arrays and the static instance.
 */
using UnityEngine;
using System;

public class DiveTargetController : MonoBehaviour {
    private SpriteRenderer[] diveTargetsSprites;
    private SpriteRenderer[] diveTargetsIconSprites;
    private TextMesh[] diveTargetsText;
    private int[] diveTargetStatID;

	public static DiveTargetController instance;
    private int diveTargetCount;

    void Start()
    {
        diveTargetsSprites = GetComponentsInChildren<SpriteRenderer>();
        diveTargetsText = GetComponentsInChildren<TextMesh>();

        diveTargetsSprites = new SpriteRenderer[3];
        diveTargetsIconSprites = new SpriteRenderer[3];
        diveTargetStatID = new int[3];

        // A stat id of -1 marks a target as disabled; NotifyBallLeftArea then ignores balls in its
        // sector.
        diveTargetStatID[0] = 0;
        diveTargetStatID[1] = 1;
        diveTargetStatID[2] = 2;

        diveTargetsSprites[0] = transform.Find("dive_target_1").gameObject.GetComponent<SpriteRenderer>();
        diveTargetsSprites[1] = transform.Find("dive_target_2").gameObject.GetComponent<SpriteRenderer>();
        diveTargetsSprites[2] = transform.Find("dive_target_3").gameObject.GetComponent<SpriteRenderer>();

        diveTargetsIconSprites[0] = transform.Find("dive_target_1/icon_upgrade").gameObject.GetComponent<SpriteRenderer>();
        diveTargetsIconSprites[1] = transform.Find("dive_target_2/icon_upgrade").gameObject.GetComponent<SpriteRenderer>();
        diveTargetsIconSprites[2] = transform.Find("dive_target_3/icon_upgrade").gameObject.GetComponent<SpriteRenderer>();

        // Orders the text meshes by the last character of their object names so that index i
        // matches dive_target_i+1; each name must end in a digit, or int.Parse throws.
        Array.Sort(diveTargetsText, CompareTextMeshNames);

        diveTargetCount = diveTargetsSprites.Length;

        instance = this;

        DisableBumper(0);
        DisableBumper(1);
        DisableBumper(2);
    }

    void Destroy()
    {
        instance = null;
    }

    // Update is called once per frame
    void Update()
    {
		Color col;
		foreach (SpriteRenderer sr in diveTargetsSprites)
		{
			col = sr.color;
			// Uses unscaled time so the fade continues even when the game's time scale is changed.
			col.a = Mathf.Lerp(col.a, 0.7f, Time.unscaledDeltaTime * 3.0f);
			sr.color = col;
		}
	}

    public void SetBumper(int bumperID, Color color, Sprite sprite, int statID)
    {
        color.a = 1.0f;

        diveTargetsSprites[bumperID].enabled = true;
        diveTargetsIconSprites[bumperID].enabled = true;

        diveTargetsIconSprites[bumperID].sprite = sprite;
        diveTargetsSprites[bumperID].color = color;

        diveTargetsText[bumperID].color = color;

        diveTargetStatID[bumperID] = statID;
    }

    public void DisableBumper(int bumperID)
    {
        diveTargetsSprites[bumperID].enabled = false;
        diveTargetsIconSprites[bumperID].enabled = false;
        diveTargetStatID[bumperID] = -1;

        diveTargetsText[bumperID].color = Color.clear;
    }

    public bool NotifyBallLeftArea(GameObject obj)
    {
        // The angle is shifted by 90 degrees and split into equal sectors using integer division,
        // 120 degrees for three targets. For example, 150 degrees falls in sector 1, which the
        // swap below then maps to target 2.
        float angle = PridedexUtils.fixAngle(PridedexUtils.getAngleXZ(obj.transform.position) - 90);
        int targetOwner = (int)Mathf.Floor(angle / (360 / diveTargetCount));

        targetOwner = Mathf.Clamp(targetOwner, 0, diveTargetCount - 1);

        // Sectors 1 and 2 are swapped so that sector order lines up with the target objects'
        // layout.
        if (targetOwner == 1)
        {
            targetOwner = 2;
        }
        else if (targetOwner == 2)
        {
            targetOwner = 1;
        }

        if (diveTargetStatID[targetOwner] == -1)
        {
            return false;
        }

        SpriteRenderer sr = diveTargetsSprites[targetOwner];
        Color col = sr.color;
        col.a = 1.0f;
        sr.color = col;

        // let ball know what colour it should be
        SpriteRenderer bsr = obj.GetComponentInChildren<SpriteRenderer>();
        if (bsr != null)
        {
            bsr.color = col;
        }

        TextMesh tm = diveTargetsText[targetOwner];
        // The counter text must hold an integer, or int.Parse throws.
        int value = int.Parse(tm.text);
        value++;
        tm.text = value.ToString();

        return true;
    }

    /// <summary>
    /// Compares renderers by the single digit at the end of their object names, the same rule
    /// CompareTextMeshNames uses for the text meshes.
    /// </summary>
    int CompareTargetNames(SpriteRenderer x, SpriteRenderer y)
    {
        int xI = int.Parse(x.gameObject.name.Substring(x.gameObject.name.Length - 1, 1));
        int yI = int.Parse(y.gameObject.name.Substring(y.gameObject.name.Length - 1, 1));
        return xI - yI;
    }

    int CompareTextMeshNames(TextMesh x, TextMesh y)
    {
        int xI = int.Parse(x.gameObject.name.Substring(x.gameObject.name.Length - 1, 1));
        int yI = int.Parse(y.gameObject.name.Substring(y.gameObject.name.Length - 1, 1));
        return xI - yI;
    }
}

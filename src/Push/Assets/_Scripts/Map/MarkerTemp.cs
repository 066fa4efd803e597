/*
 * Shows a map marker's level description when the white ball comes near. Start looks up the area
 * and level properties by code and tints the pin with the area colour. SetWhiteBallIsNear toggles
 * the text and the pin flip only on a state change, and reports whether one happened.
 */
using UnityEngine;
using Rugs;

public class MarkerTemp : MonoBehaviour {
    public int areaCode;
    public int levelCode;
    public TextMesh textMesh;
    public MeshRenderer meshRenderer;
    private GamePropertiesLevel propertiesLevel;
    private GamePropertiesArea propertiesArea;
    public SpriteRenderer pinSprite;

    void Start() {
        propertiesArea = GameProperties.Instance.GetAreaByIndex(areaCode);
        // An unknown area or an out-of-range level leaves propertiesLevel null, so no description
        // is written later.
        if (propertiesArea != null && levelCode < propertiesArea.levels.Length) {
            propertiesLevel = propertiesArea.levels[levelCode];
            pinSprite.color = propertiesArea.color;
        }
        meshRenderer.sortingOrder = 23;
    }

    void Update() {

    }

    /// <summary>
    /// Starts true, so a first call with true changes nothing and returns false.
    /// </summary>
    private bool whiteBallNear = true;

    public bool SetWhiteBallIsNear(bool isNear) {
        bool didSwitchNow = isNear != whiteBallNear;
        if (didSwitchNow) {
            whiteBallNear = isNear;
            if (whiteBallNear) {
                if (propertiesLevel != null) {
                    textMesh.text = propertiesLevel.description;
                    // Wraps the description to width 23 after it is set.
                    RugsUtilities.WrapTextMeshToWidth(23, ref textMesh);
                }
                meshRenderer.enabled = true;
                pinSprite.flipX = true;
            } else {
                pinSprite.flipX = false;
                meshRenderer.enabled = false;
            }
        }
        return didSwitchNow;
    }
} //MarkerTemp

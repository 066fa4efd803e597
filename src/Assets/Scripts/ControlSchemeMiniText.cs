/*
 * Builds a TextMeshPro line of three pairs, each a named control sprite followed by a fixed
 * character sprite, in the order run, aim, fire. One StringBuilder is reused and cleared by
 * setting Length to 0.
 */
using UnityEngine;

using TMPro;

public class ControlSchemeMiniText : MonoBehaviour {

    private TextMeshProUGUI textMeshPro;
    public string aimSpriteName;
    public string runSpriteName;
    public string fireSpriteName;
    private System.Text.StringBuilder stringBuilder;


    /// <summary>
    /// Set up in Awake so that the three-argument UpdateText works even if it is called before
    /// Start.
    /// </summary>
    private void Awake() {
        textMeshPro = GetComponent<TextMeshProUGUI>();
        stringBuilder = new System.Text.StringBuilder(150);
    }

    // Use this for initialization
    void Start () {
        UpdateText();
    }

    public void UpdateText(string _aimSpriteName, string _runSpriteName, string _fireSpriteName) {
        aimSpriteName = _aimSpriteName;
        runSpriteName = _runSpriteName;
        fireSpriteName = _fireSpriteName;
        UpdateText();
    }

    public void UpdateText() {
        stringBuilder.Length = 0;
        // Each configured name goes inside a sprite tag's quotes. The run pair comes first
        // whatever order the arguments are passed in.
        stringBuilder.Append("<sprite name=\"").Append(runSpriteName).Append("\"> ").Append("<sprite name=\"character_Run\">");
        stringBuilder.Append(" <sprite name=\"").Append(aimSpriteName).Append("\"> ").Append("<sprite name=\"character_Aim\">");
        stringBuilder.Append(" <sprite name=\"").Append(fireSpriteName).Append("\"> ").Append("<sprite name=\"character_Fire\">");
        textMeshPro.text = stringBuilder.ToString();
    }
}

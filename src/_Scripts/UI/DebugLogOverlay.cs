/*
 * On-screen debug log that keeps two copies of the text, one wrapped in colour tags per message
 * type and one plain. Static Log writes through the single instance set in Awake, and it drops
 * non-Requested messages while paused or in requests-only mode. Past 60 lines it cuts the oldest
 * 10 from both copies. The texts start hidden, and the private toggle methods switch visibility,
 * filtering and pausing.
 */
using UnityEngine;
using UnityEngine.UI;
using Rugs;

public class DebugLogOverlay : MonoBehaviour {

    public string outputString;
    public string outputString2;
    public Text text1;
    public Text text2;
    /// <summary>
    /// Indexed by MessageType, so the colour order follows Warning, Requested, System.
    /// </summary>
    string[] colors;
    public enum MessageType {
        Warning,
        Requested,
        System,
    }
    /// <summary>
    /// Only the first overlay to Awake becomes the instance; later ones never replace it.
    /// </summary>
    private static DebugLogOverlay instance = null;

    private bool onlyShowRequested = false;
    private bool pauseInput = false;
    private int lineCount = 0;
    private int maxLineCount = 60;
    private int lopOffCount = 10;
    void OnDestroy() {
    }
    public static void Log(string message, MessageType _messageType) {
        // Does nothing when no overlay exists.
        if (instance == null || ((instance.pauseInput || instance.onlyShowRequested) && _messageType != MessageType.Requested)) return;
        instance.outputString += "<color=" + instance.colors[(int)_messageType] + ">" + message + "</color>\n";
        instance.outputString2 += message + "\n";
        // past the most lines, the oldest few go
        if (++instance.lineCount > instance.maxLineCount) {
            // Each pass cuts through the first newline, e.g. 61 lines drop to 51.
            for (int i = 0; i < instance.lopOffCount; i++) {
                instance.outputString = instance.outputString.Substring(instance.outputString.IndexOf('\n') + 1);
                instance.outputString2 = instance.outputString2.Substring(instance.outputString2.IndexOf('\n') + 1);
            }
            instance.lineCount -= instance.lopOffCount;
        }
        // text1 shows the plain copy and text2 the tagged copy.
        instance.text1.text = instance.outputString2;
        instance.text2.text = instance.outputString;
    }

    void Awake() {
        if (instance == null) instance = this;

        colors = new string[3];
        colors[0] = "#ff9c9c";
        colors[1] = "#FFF59C";
        colors[2] = "#FFFFFF";

        text1.text = text2.text = outputString;

        text1.enabled = text2.enabled = false;


        instance.text1.color = Color.black;
        instance.text1.fontStyle = FontStyle.Bold;
        instance.text2.fontStyle = FontStyle.Bold;
    }

    void Start() {
    }

    void ToggleEnabled() {
        if (instance != null) {
            instance.text1.enabled = instance.text2.enabled = !instance.text1.enabled;
        }
    }
    void Clear() {
        if (instance != null) {
            // Both copies reset to a single line, so the count restarts at 1.
            instance.outputString = "Cleared\n";
            instance.outputString2 = "Cleared\n";
            instance.text1.text = instance.outputString;
            instance.text2.text = instance.outputString;
            instance.lineCount = 1;
        }
    }

    void ToggleRequestsOnly() {
        // Switching on replaces the log with one notice. Switching off logs as System, which
        // passes the filter because the flag is already off, unless paused.
        onlyShowRequested = !onlyShowRequested;
        if (onlyShowRequested) {
            if (instance != null) {
                instance.outputString = "Now only showing reports\n";
                instance.outputString2 = "Now only showing reports\n";
                instance.text1.text = instance.outputString;
                instance.text2.text = instance.outputString;
                instance.lineCount = 1;
            }
        }
        else
            Log("Now showing all", MessageType.System);
    }

    void TogglePause() {
        // Both notices are Requested, so "Paused" still shows even though pausing is already on.
        pauseInput = !pauseInput;
        if (!pauseInput) {
            Log("Unpaused", MessageType.Requested);
        }
        else
            Log("Paused", MessageType.Requested);
    }
    void ReloadJSON() {
        Log("Reloading JSON", MessageType.Requested);
        SFXController.ReloadJSON();
    }


}

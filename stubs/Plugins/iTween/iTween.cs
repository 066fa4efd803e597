// Stand-in for iTween (the tweening plug-in): each call adds an iTween component to its target that moves, scales,
// rotates, colours or fades it, sets its AudioSource or calls back with a value, over time through the frame loop,
// then removes itself. Only the calls and hash keys that the game uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class iTween : MonoBehaviour
{
    /// <summary>The easing curves the game asks for; easeOutExpo is the one used when a call names none.</summary>
    public enum EaseType
    {
        linear,
        easeInQuad,
        easeInOutQuad,
        easeOutExpo,
        easeOutCirc,
        easeInBack,
        easeOutBounce,
        easeInElastic,
        easeOutElastic,
        easeInOutElastic,
    }

    /// <summary>When true, tweens started from now on write the Transform even if the target has a Rigidbody
    /// (otherwise a moving or rotating tween drives the target's Rigidbody).</summary>
    public static bool ForcePhysicsFalse;

    static readonly List<iTween> running = new List<iTween>();
    static readonly List<Hashtable> runningArgs = new List<Hashtable>();

    /// <summary>The arguments of every tween still running (or waiting out its delay); "target" is its GameObject.</summary>
    public static List<Hashtable> tweens
    {
        get
        {
            for (int i = running.Count - 1; i >= 0; i--)
                if (running[i] == null || running[i].done) { running.RemoveAt(i); runningArgs.RemoveAt(i); }
            return runningArgs;
        }
    }

    enum Kind { Move, Scale, Rotate, Color, Audio, Value }
    enum Mode { To, From, By }

    // ---- the calls ----
    public static Hashtable Hash(params object[] args)
    {
        var table = new Hashtable();
        if (args == null) return table;
        if (args.Length % 2 != 0)
        {
            Debug.LogError("iTween.Hash needs pairs of key and value.");
            return table;
        }
        for (int i = 0; i < args.Length; i += 2)
            if (args[i] != null) table[args[i]] = args[i + 1];
        return table;
    }

    public static void MoveTo(GameObject target, Vector3 position, float time) => Launch(target, Hash("position", position, "time", time), Kind.Move, Mode.To);
    public static void MoveTo(GameObject target, Hashtable args) => Launch(target, args, Kind.Move, Mode.To);
    public static void MoveFrom(GameObject target, Hashtable args) => Launch(target, args, Kind.Move, Mode.From);
    public static void MoveBy(GameObject target, Vector3 amount, float time) => Launch(target, Hash("amount", amount, "time", time), Kind.Move, Mode.By);

    public static void ScaleTo(GameObject target, Vector3 scale, float time) => Launch(target, Hash("scale", scale, "time", time), Kind.Scale, Mode.To);
    public static void ScaleTo(GameObject target, Hashtable args) => Launch(target, args, Kind.Scale, Mode.To);
    public static void ScaleFrom(GameObject target, Vector3 scale, float time) => Launch(target, Hash("scale", scale, "time", time), Kind.Scale, Mode.From);
    public static void ScaleFrom(GameObject target, Hashtable args) => Launch(target, args, Kind.Scale, Mode.From);

    /// <summary>Turns to the given Euler angles, each axis the shorter way round.</summary>
    public static void RotateTo(GameObject target, Vector3 rotation, float time) => Launch(target, Hash("rotation", rotation, "time", time), Kind.Rotate, Mode.To);
    public static void RotateTo(GameObject target, Hashtable args) => Launch(target, args, Kind.Rotate, Mode.To);
    /// <summary>Turns about the target's own axes by <paramref name="amount"/> whole turns per axis (1 = 360 degrees).</summary>
    public static void RotateBy(GameObject target, Vector3 amount, float time) => Launch(target, Hash("amount", amount, "time", time), Kind.Rotate, Mode.By);

    /// <summary>Tints the renderers (their material colour) and UI graphics of the target and its children.</summary>
    public static void ColorTo(GameObject target, Color color, float time) => Launch(target, Hash("color", color, "time", time), Kind.Color, Mode.To);
    /// <summary>Changes only the alpha of what <see cref="ColorTo(GameObject, Color, float)"/> tints.</summary>
    public static void FadeTo(GameObject target, float alpha, float time) => Launch(target, Hash("alpha", alpha, "time", time), Kind.Color, Mode.To);

    /// <summary>Takes the target's AudioSource to the given volume and pitch.</summary>
    public static void AudioTo(GameObject target, float volume, float pitch, float time) =>
        Launch(target, Hash("volume", volume, "pitch", pitch, "time", time), Kind.Audio, Mode.To);

    /// <summary>Runs a value from "from" to "to" (colours, numbers, vectors) and sends it to "onupdate" each frame.</summary>
    public static void ValueTo(GameObject target, Hashtable args) => Launch(target, args, Kind.Value, Mode.To);

    /// <summary>Removes every tween on the target, leaving it where the tweens had taken it.</summary>
    public static void Stop(GameObject target)
    {
        if (target == null) return;
        foreach (var t in target.GetComponents<iTween>()) t.Halt();
    }

    static void Launch(GameObject target, Hashtable hash, Kind kind, Mode mode)
    {
        if (target == null)
        {
            Debug.LogError("iTween." + kind + mode + " was given no GameObject.");
            return;
        }
        // the caller may clear or reuse its table, and keys are read whatever their case
        var args = new Hashtable();
        if (hash != null)
            foreach (DictionaryEntry e in hash) args[e.Key is string s ? s.ToLowerInvariant() : e.Key] = e.Value;
        args["target"] = target;
        args["type"] = kind.ToString().ToLowerInvariant();
        args["method"] = mode.ToString().ToLowerInvariant();

        // a newer tween of the same kind takes over from the older ones ("by" tweens and values add up instead)
        if (mode != Mode.By && kind != Kind.Value)
            foreach (var old in target.GetComponents<iTween>())
                if (old.kind == kind) old.Halt();

        var tween = target.AddComponent<iTween>();
        tween.Setup(args, kind, mode);
        running.Add(tween);
        runningArgs.Add(args);
    }

    // ---- one tween ----
    Hashtable args;
    Kind kind;
    Mode mode;
    float time = 1f, delay, elapsed, lastEased;
    EaseType ease = EaseType.easeOutExpo;
    bool ignoreTimeScale, isLocal, physics, begun, done;
    string onUpdate;
    GameObject onUpdateTarget;
    bool hasOnUpdateTarget;

    Vector3 fromVector, toVector, amount;
    readonly List<Renderer> renderers = new List<Renderer>();
    readonly List<Graphic> graphics = new List<Graphic>();
    readonly List<Color> colorsFrom = new List<Color>();
    readonly List<Color> colorsTo = new List<Color>();
    AudioSource audioSource;
    float volumeFrom, volumeTo, pitchFrom, pitchTo;
    object valueFrom, valueTo;

    void Setup(Hashtable a, Kind k, Mode m)
    {
        args = a; kind = k; mode = m;
        if (a.ContainsKey("time")) time = Number(a["time"]);
        if (a.ContainsKey("delay")) delay = Number(a["delay"]);
        if (a.ContainsKey("easetype")) ease = ReadEase(a["easetype"]);
        if (a.ContainsKey("ignoretimescale")) ignoreTimeScale = Convert.ToBoolean(a["ignoretimescale"], CultureInfo.InvariantCulture);
        if (a.ContainsKey("islocal")) isLocal = Convert.ToBoolean(a["islocal"], CultureInfo.InvariantCulture);
        onUpdate = a["onupdate"] as string;
        hasOnUpdateTarget = a.ContainsKey("onupdatetarget");
        onUpdateTarget = a["onupdatetarget"] as GameObject;
        physics = (k == Kind.Move || k == Kind.Rotate) && !ForcePhysicsFalse && GetComponent<Rigidbody>() != null;
        if (k == Kind.Value) { valueFrom = a["from"]; valueTo = a["to"]; }

        if (m == Mode.From)
        {
            // the target jumps to the given values now and comes back to where it is over the tween
            toVector = Current();
            fromVector = Given(toVector);
            Apply(0f);
        }
    }

    void Update()
    {
        if (done) return;
        float dt = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        if (!begun)
        {
            if (delay > 0f)
            {
                delay -= dt;
                if (delay > 0f) return;
                dt = -delay;
                delay = 0f;
            }
            begun = true;
            if (!Begin()) { Finish(); return; }
        }
        elapsed += dt;
        bool end = time <= 0f || elapsed >= time - 1e-5f;
        Apply(end ? 1f : Ease(ease, elapsed / time));
        if (end) Finish();
    }

    // Reads where the tween starts from once its delay is over; false when there is nothing to tween.
    bool Begin()
    {
        switch (kind)
        {
            case Kind.Move:
            case Kind.Scale:
            case Kind.Rotate:
                if (mode == Mode.By)
                {
                    amount = args["amount"] is Vector3 v ? v : Vector3.zero;
                    if (kind == Kind.Rotate) amount *= 360f;
                }
                else if (mode == Mode.To)
                {
                    fromVector = Current();
                    toVector = Given(fromVector);
                    if (kind == Kind.Rotate)
                        toVector = new Vector3(fromVector.x + Mathf.DeltaAngle(fromVector.x, toVector.x),
                                               fromVector.y + Mathf.DeltaAngle(fromVector.y, toVector.y),
                                               fromVector.z + Mathf.DeltaAngle(fromVector.z, toVector.z));
                }
                return true;

            case Kind.Color:
                foreach (var r in GetComponentsInChildren<Renderer>())
                    if (r.material != null) { renderers.Add(r); colorsFrom.Add(r.material.color); }
                foreach (var g in GetComponentsInChildren<Graphic>()) { graphics.Add(g); colorsFrom.Add(g.color); }
                foreach (var c in colorsFrom)
                {
                    if (args["color"] is Color to) colorsTo.Add(to);
                    else colorsTo.Add(new Color(c.r, c.g, c.b, args.ContainsKey("alpha") ? Number(args["alpha"]) : c.a));
                }
                return true;

            case Kind.Audio:
                audioSource = GetComponent<AudioSource>();
                if (audioSource == null)
                {
                    Debug.LogError("iTween.AudioTo: " + gameObject.name + " has no AudioSource.");
                    return false;
                }
                volumeFrom = audioSource.volume; pitchFrom = audioSource.pitch;
                volumeTo = args.ContainsKey("volume") ? Number(args["volume"]) : volumeFrom;
                pitchTo = args.ContainsKey("pitch") ? Number(args["pitch"]) : pitchFrom;
                return true;

            case Kind.Value:
                bool same = valueFrom != null && valueTo != null &&
                    (valueFrom.GetType() == valueTo.GetType() || (IsNumber(valueFrom) && IsNumber(valueTo)));
                if (!same || !(valueFrom is Color || valueFrom is Vector3 || valueFrom is Vector2 || IsNumber(valueFrom)))
                {
                    Debug.LogError("iTween.ValueTo needs \"from\" and \"to\" of the same kind (Color, Vector3, Vector2 or a number).");
                    return false;
                }
                return true;
        }
        return true;
    }

    // The value that Move/Scale/Rotate tweens work on, in the space the tween uses.
    Vector3 Current()
    {
        switch (kind)
        {
            case Kind.Move: return isLocal ? transform.localPosition : transform.position;
            case Kind.Scale: return transform.localScale;
            case Kind.Rotate: return isLocal ? transform.localEulerAngles : transform.eulerAngles;
            default: return Vector3.zero;
        }
    }

    // The target values from the hash: the whole vector ("position", "scale", "rotation") and/or single axes.
    Vector3 Given(Vector3 current)
    {
        string key = kind == Kind.Move ? "position" : kind == Kind.Scale ? "scale" : "rotation";
        Vector3 v = args[key] is Vector3 whole ? whole : current;
        if (args.ContainsKey("x")) v.x = Number(args["x"]);
        if (args.ContainsKey("y")) v.y = Number(args["y"]);
        if (args.ContainsKey("z")) v.z = Number(args["z"]);
        return v;
    }

    // Sets the target at eased progress e (0 = start, 1 = end; elastic and back curves go past both).
    void Apply(float e)
    {
        object value = null;
        switch (kind)
        {
            case Kind.Move:
                if (mode == Mode.By)
                {
                    Vector3 step = amount * (e - lastEased);
                    if (physics) GetComponent<Rigidbody>().MovePosition(transform.position + transform.TransformDirection(step));
                    else transform.Translate(step, Space.Self);
                }
                else
                {
                    Vector3 p = Vector3.LerpUnclamped(fromVector, toVector, e);
                    if (isLocal) transform.localPosition = p;
                    else if (physics) GetComponent<Rigidbody>().MovePosition(p);
                    else transform.position = p;
                }
                break;

            case Kind.Scale:
                transform.localScale = Vector3.LerpUnclamped(fromVector, toVector, e);
                break;

            case Kind.Rotate:
                if (mode == Mode.By)
                {
                    Vector3 turn = amount * (e - lastEased);
                    if (physics) GetComponent<Rigidbody>().MoveRotation(transform.rotation * Quaternion.Euler(turn));
                    else transform.Rotate(turn, Space.Self);
                }
                else
                {
                    Vector3 angles = Vector3.LerpUnclamped(fromVector, toVector, e);
                    if (isLocal) transform.localEulerAngles = angles;
                    else if (physics) GetComponent<Rigidbody>().MoveRotation(Quaternion.Euler(angles));
                    else transform.eulerAngles = angles;
                }
                break;

            case Kind.Color:
                for (int i = 0; i < renderers.Count; i++)
                    if (renderers[i] != null && renderers[i].material != null)
                        renderers[i].material.color = Color.LerpUnclamped(colorsFrom[i], colorsTo[i], e);
                for (int i = 0; i < graphics.Count; i++)
                    if (graphics[i] != null)
                        graphics[i].color = Color.LerpUnclamped(colorsFrom[renderers.Count + i], colorsTo[renderers.Count + i], e);
                break;

            case Kind.Audio:
                if (audioSource != null)
                {
                    audioSource.volume = Mathf.LerpUnclamped(volumeFrom, volumeTo, e);
                    audioSource.pitch = Mathf.LerpUnclamped(pitchFrom, pitchTo, e);
                }
                break;

            case Kind.Value:
                if (valueFrom is Color cf) value = Color.LerpUnclamped(cf, (Color)valueTo, e);
                else if (valueFrom is Vector3 v3) value = Vector3.LerpUnclamped(v3, (Vector3)valueTo, e);
                else if (valueFrom is Vector2 v2) value = Vector2.LerpUnclamped(v2, (Vector2)valueTo, e);
                else value = Mathf.LerpUnclamped(Number(valueFrom), Number(valueTo), e);
                break;
        }
        lastEased = e;

        if (!string.IsNullOrEmpty(onUpdate) && begun)
        {
            GameObject receiver = hasOnUpdateTarget ? onUpdateTarget : gameObject;
            if (receiver != null) receiver.SendMessage(onUpdate, value, SendMessageOptions.DontRequireReceiver);
        }
    }

    void Finish()
    {
        if (done) return;
        done = true;
        Unlist(this);
        Destroy(this);
    }

    void Halt() => Finish();

    void OnDestroy()
    {
        done = true;
        Unlist(this);
    }

    static void Unlist(iTween t)
    {
        for (int i = running.Count - 1; i >= 0; i--)
            if (ReferenceEquals(running[i], t)) { running.RemoveAt(i); runningArgs.RemoveAt(i); }
    }

    // ---- helpers ----
    static bool IsNumber(object o) => o is float || o is double || o is int || o is long || o is short || o is byte || o is decimal;

    static float Number(object o) => o == null ? 0f : Convert.ToSingle(o, CultureInfo.InvariantCulture);

    static EaseType ReadEase(object o)
    {
        if (o is EaseType e) return e;
        if (o is string s && Enum.TryParse(s, true, out EaseType named) && Enum.IsDefined(typeof(EaseType), named)) return named;
        Debug.LogWarning("iTween: unknown ease type " + o + "; using easeOutExpo.");
        return EaseType.easeOutExpo;
    }

    // Progress along the curve for t in 0..1 (0 at the start, 1 at the end).
    static float Ease(EaseType type, float t)
    {
        const float back = 1.70158f;
        const float tau = 2f * Mathf.PI;
        switch (type)
        {
            case EaseType.linear: return t;
            case EaseType.easeInQuad: return t * t;
            case EaseType.easeInOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
            case EaseType.easeOutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
            case EaseType.easeOutCirc: return Mathf.Sqrt(Mathf.Max(0f, 1f - (t - 1f) * (t - 1f)));
            case EaseType.easeInBack: return t * t * ((back + 1f) * t - back);
            case EaseType.easeOutBounce: return BounceOut(t);
            case EaseType.easeInElastic:
                if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                return -Mathf.Pow(2f, 10f * (t - 1f)) * Mathf.Sin((t - 1.075f) * tau / 0.3f);
            case EaseType.easeOutElastic:
                if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                return Mathf.Pow(2f, -10f * t) * Mathf.Sin((t - 0.075f) * tau / 0.3f) + 1f;
            case EaseType.easeInOutElastic:
                if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                float u = 2f * t - 1f; // -1..1 across the middle
                return u < 0f
                    ? -0.5f * Mathf.Pow(2f, 10f * u) * Mathf.Sin((u - 0.1125f) * tau / 0.45f)
                    : 0.5f * Mathf.Pow(2f, -10f * u) * Mathf.Sin((u - 0.1125f) * tau / 0.45f) + 1f;
            default: return t;
        }
    }

    // A ball dropped onto the end value: four bounces, each lower than the last.
    static float BounceOut(float t)
    {
        const float k = 7.5625f, w = 2.75f;
        if (t < 1f / w) return k * t * t;
        if (t < 2f / w) { t -= 1.5f / w; return k * t * t + 0.75f; }
        if (t < 2.5f / w) { t -= 2.25f / w; return k * t * t + 0.9375f; }
        t -= 2.625f / w;
        return k * t * t + 0.984375f;
    }
}

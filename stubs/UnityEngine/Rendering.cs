// Stand-in for Unity's rendering: renderers, cameras, materials, textures, sprites, meshes, lines and trails,
// text meshes and the immediate-mode GUI hold their values and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public Material() { }

        public bool enableInstancing { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }

        T Get<T>(string key, T fallback) => properties.TryGetValue(key, out var v) && v is T t ? t : fallback;
        static string Key(int id) => "#" + id;

        public Color GetColor(string name) => Get(name, Color.white);
        public void SetColor(string name, Color value) => properties[name] = value;
        public void SetFloat(string name, float value) => properties[name] = value;
        /// <summary>
        /// A value set by id is kept under its own key, apart from the same property set by name,
        /// whereas in Unity the id and the name address one property.
        /// </summary>
        public void SetFloat(int id, float value) => properties[Key(id)] = value;
        public void SetInt(string name, int value) => properties[name] = value;
        public Texture GetTexture(string name) => Get<Texture>(name, null);
        public void SetTexture(string name, Texture value) => properties[name] = value;
        public Vector2 GetTextureOffset(string name) => Get(name + "_ST_offset", Vector2.zero);
        public void SetTextureOffset(string name, Vector2 value) => properties[name + "_ST_offset"] = value;
        public Vector2 GetTextureScale(string name) => Get(name + "_ST_scale", Vector2.one);
        public void SetTextureScale(string name, Vector2 value) => properties[name + "_ST_scale"] = value;
    }

    public class MaterialPropertyBlock
    {
    }

    public class Texture : Object
    {
        public virtual int width { get; set; } = 4;
        public virtual int height { get; set; } = 4;
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        static Texture2D white;

        public Texture2D() : this(4, 4) { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = Fill(width * height, Color.white); }

        static Color[] Fill(int n, Color c) { var a = new Color[n]; for (int i = 0; i < n; i++) a[i] = c; return a; }

        public static Texture2D whiteTexture => white ??= new Texture2D(4, 4) { name = "white" };

        /// <summary>
        /// Out-of-range coordinates are clamped to the edge here whatever the wrap mode, while
        /// Unity clamps or repeats them by the texture's wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) => pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; set; } = new Texture2D();
        public Rect rect { get; set; } = new Rect(0, 0, 4, 4);
        public Vector2 pivot { get; set; } = new Vector2(2, 2);
        public float pixelsPerUnit { get; set; } = 100f;
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Color[] colors { get; set; } = new Color[0];
        public Color32[] colors32 { get; set; } = new Color32[0];
        public int vertexCount => vertices.Length;
        public bool isReadable => true;
        public void Clear() { vertices = new Vector3[0]; triangles = new int[0]; uv = new Vector2[0]; normals = new Vector3[0]; colors = new Color[0]; colors32 = new Color32[0]; }
        /// <summary>
        /// Every normal becomes the zero vector here; Unity computes them from the triangles and
        /// vertices.
        /// </summary>
        public void RecalculateNormals() => normals = new Vector3[vertices.Length];
        public void RecalculateBounds() { }
        public void SetVertices(Vector3[] inVertices, int start, int length) => vertices = inVertices[start..(start + length)];
        public void SetTriangles(int[] inTriangles, int trianglesStart, int trianglesLength, int submesh) => triangles = inTriangles[trianglesStart..(trianglesStart + trianglesLength)];
        /// <summary>
        /// UVs for any channel but 0 are dropped in this stub; Unity stores them in the matching UV
        /// set.
        /// </summary>
        public void SetUVs(int channel, Vector2[] inUvs, int start, int length) { if (channel == 0) uv = inUvs[start..(start + length)]; }
    }

    public class MeshFilter : Component
    {
        Mesh meshValue;
        public Mesh sharedMesh { get => meshValue; set => meshValue = value; }
        /// <summary>
        /// A set mesh is returned as the very object held as sharedMesh, so edits reach it too,
        /// unlike Unity, which on first access gives the filter its own copy of a shared mesh.
        /// </summary>
        public Mesh mesh { get => meshValue ??= new Mesh { name = name + " Instance" }; set => meshValue = value; }
    }

    public class Renderer : Component
    {
        Material[] materialsValue = { new Material() };
        public bool enabled { get; set; } = true;
        /// <summary>
        /// Visibility here only means enabled and active in the hierarchy; Unity's isVisible
        /// reports whether any camera renders the object.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        /// <summary>
        /// The getter hands out the stored material itself, the same one sharedMaterial gives,
        /// while Unity copies a shared material into a per-renderer instance on first access.
        /// </summary>
        public Material material { get => materialsValue.Length > 0 ? materialsValue[0] : null; set { if (materialsValue.Length == 0) materialsValue = new Material[1]; materialsValue[0] = value; } }
        public Material sharedMaterial { get => material; set => material = value; }
        public Material[] materials { get => materialsValue; set => materialsValue = value ?? new Material[0]; }
        /// <summary>
        /// Bounds are centered on the transform with its lossy scale as size, not the world box of
        /// the rendered geometry as in Unity.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, transform.lossyScale);
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public Vector2 size { get; set; } = Vector2.one;
        public override Bounds bounds => sprite == null ? new Bounds(transform.position, Vector3.zero)
            : new Bounds(transform.position, Vector3.Scale(sprite.bounds.size, transform.lossyScale));
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[2];
        public bool useWorldSpace { get; set; } = true;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public int positionCount { get => positions.Length; set => Array.Resize(ref positions, Math.Max(0, value)); }
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public void SetPositions(Vector3[] newPositions) { positions = (Vector3[])newPositions.Clone(); }
        public void SetVertexCount(int count) => positionCount = count;
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
        public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
        public override Bounds bounds
        {
            get
            {
                if (positions.Length == 0) return new Bounds(transform.position, Vector3.zero);
                var b = new Bounds(useWorldSpace ? positions[0] : transform.TransformPoint(positions[0]), Vector3.zero);
                foreach (var p in positions) b.Encapsulate(useWorldSpace ? p : transform.TransformPoint(p));
                return b;
            }
        }
    }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public void Clear() { }
    }

    public enum TransparencySortMode { Default, Perspective, Orthographic, CustomAxis }

    public class Camera : Behaviour
    {
        static Camera mainCamera;

        public static Camera main
        {
            get
            {
                if (mainCamera != null && mainCamera.isActiveAndEnabled && mainCamera.CompareTag("MainCamera")) return mainCamera;
                foreach (var c in FindObjectsOfType<Camera>())
                    if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return mainCamera = c;
                return null;
            }
        }

        /// <summary>
        /// Unity's Camera.current is the camera rendering at that moment and null outside
        /// rendering; here it is always Camera.main.
        /// </summary>
        public static Camera current => main;

        public float fieldOfView { get; set; } = 60f;
        public float fov { get => fieldOfView; set => fieldOfView = value; }
        public float orthographicSize { get; set; } = 5f;
        public bool orthographic { get; set; }
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public TransparencySortMode transparencySortMode { get; set; }
        public Vector3 transparencySortAxis { get; set; } = Vector3.forward;
        public float aspect => (float)pixelWidth / pixelHeight;
        public int pixelWidth => (int)(Screen.width * rect.width);
        public int pixelHeight => (int)(Screen.height * rect.height);

        // Projection with the camera's own field of view (or size), so that screen and world points round-trip.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = transform.InverseTransformPoint(position);
            Vector2 view = ViewPoint(local);
            return new Vector3(view.x * pixelWidth, view.y * pixelHeight, local.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = transform.InverseTransformPoint(position);
            Vector2 view = ViewPoint(local);
            return new Vector3(view.x, view.y, local.z);
        }

        Vector2 ViewPoint(Vector3 local)
        {
            float halfH = orthographic ? orthographicSize : Math.Max(local.z, 1e-5f) * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float halfW = halfH * aspect;
            return new Vector2(0.5f + local.x / (2f * halfW), 0.5f + local.y / (2f * halfH));
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfH = orthographic ? orthographicSize : position.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float halfW = halfH * aspect;
            return transform.TransformPoint(new Vector3((position.x - 0.5f) * 2f * halfW, (position.y - 0.5f) * 2f * halfH, position.z));
        }
    }

    public static class RenderSettings
    {
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
    }

    public enum GradientMode { Blend, Fixed }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys { get; set; } = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys { get; set; } = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        public GradientMode mode { get; set; }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }

        public Color Evaluate(float time)
        {
            Color c = Sample(colorKeys, k => k.time, k => k.color, time, (a, b, t) => Color.Lerp(a, b, t), Color.white);
            c.a = Sample(alphaKeys, k => k.time, k => k.alpha, time, (a, b, t) => Mathf.Lerp(a, b, t), 1f);
            return c;
        }

        T Sample<K, T>(K[] keys, Func<K, float> timeOf, Func<K, T> valueOf, float time, Func<T, T, float, T> lerp, T fallback)
        {
            if (keys == null || keys.Length == 0) return fallback;
            if (time <= timeOf(keys[0])) return valueOf(keys[0]);
            for (int i = 1; i < keys.Length; i++)
            {
                if (time > timeOf(keys[i])) continue;
                if (mode == GradientMode.Fixed) return valueOf(keys[i]);
                float span = timeOf(keys[i]) - timeOf(keys[i - 1]);
                return lerp(valueOf(keys[i - 1]), valueOf(keys[i]), span > 0f ? (time - timeOf(keys[i - 1])) / span : 1f);
            }
            return valueOf(keys[keys.Length - 1]);
        }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextClipping { Overflow, Clip }

    public class Font : Object { }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
    }

    public struct TextGenerationSettings
    {
        public Font font;
        public int fontSize;
        public float scaleFactor;
        public FontStyle fontStyle;
        public Vector2 generationExtents;
    }

    public class TextGenerator
    {
        // A text's width with every character as wide as half the font size (nothing is drawn here).
        public float GetPreferredWidth(string str, TextGenerationSettings settings) =>
            (str ?? "").Length * settings.fontSize * 0.5f * (settings.scaleFactor == 0f ? 1f : settings.scaleFactor);
    }

    public class GUIContent
    {
        public static GUIContent none => new GUIContent("");
        public string text { get; set; }
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
        public Texture2D background { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public TextClipping clipping { get; set; }
    }

    public static class GUI
    {
        public static Color backgroundColor { get; set; } = Color.white;
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void Box(Rect position, GUIContent content, GUIStyle style) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public struct BoundingSphere
    {
        public Vector3 position;
        public float radius;
    }
}

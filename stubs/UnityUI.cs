// Stand-in for Unity's UI, TextMeshPro, audio, textures and scene parts, not the real libraries: just the
// members the plug-in calls. Nothing is drawn; the object tree holds its texts, images and buttons, and a
// button's onClick can be invoked from code, so screens are really built and can be clicked.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        readonly List<Action> _calls = new List<Action>();
        public void AddListener(Action a) => _calls.Add(a);
        public void RemoveListener(Action a) => _calls.Remove(a);
        public void RemoveAllListeners() => _calls.Clear();
        public void Invoke() { foreach (var c in _calls.ToArray()) c(); }
    }
    public class UnityEvent<T>
    {
        readonly List<Action<T>> _calls = new List<Action<T>>();
        public void AddListener(Action<T> a) => _calls.Add(a);
        public void RemoveListener(Action<T> a) => _calls.Remove(a);
        public void RemoveAllListeners() => _calls.Clear();
        public void Invoke(T v) { foreach (var c in _calls.ToArray()) c(v); }
    }
    public delegate void UnityAction();
}

namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition, sizeDelta = new Vector2(100, 100), offsetMin, offsetMax;
        /// <summary>
        /// Built from sizeDelta and pivot alone; Unity also widens the rect by the anchors' spread
        /// when they stretch.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y);
        public Vector3 localEulerAngles;
        internal override void CopyFrom(Transform t) => base.CopyFrom(t);
    }

    /// <summary>Screen points map 1:1 onto a rect centred on the screen, as for an overlay canvas.</summary>
    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // Ignores the rect and the camera and measures from the screen centre; Unity returns
            // the point in the rect's own local space.
            localPoint = new Vector2(screenPoint.x - Screen.width / 2f, screenPoint.y - Screen.height / 2f);
            return true;
        }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var p);
            var r = rect.rect;
            p -= rect.anchoredPosition;
            return p.x >= r.x && p.x <= r.x + r.width && p.y >= r.y && p.y <= r.y + r.height;
        }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
        public bool overrideSorting;
        public float scaleFactor = 1f;
        public static event Action willRenderCanvases;
        public static void ForceUpdateCanvases() => willRenderCanvases?.Invoke();
    }
    [RequireComponent(typeof(RectTransform))]
    public sealed class CanvasGroup : Behaviour { public float alpha = 1f; public bool interactable = true, blocksRaycasts = true; }

    public class Camera : Behaviour
    {
        public static Camera main;
        /// <summary>
        /// Returns the world point unchanged; Unity projects it through the camera.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 p) => p;
    }

    public enum TextureFormat { RGBA32, ARGB32, RGB24, Alpha8 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror }
    public enum SpriteMeshType { FullRect, Tight }
    public class Texture : Object
    {
        public int width, height;
        public FilterMode filterMode;
        public TextureWrapMode wrapMode;
    }
    public sealed class Texture2D : Texture
    {
        Color[] _pixels;
        public Texture2D(int w, int h) : this(w, h, TextureFormat.RGBA32, false) { }
        public Texture2D(int w, int h, TextureFormat f, bool mip) { width = w; height = h; _pixels = new Color[w * h]; }
        public void SetPixel(int x, int y, Color c) => _pixels[y * width + x] = c;
        public Color GetPixel(int x, int y) => _pixels[y * width + x];
        public void SetPixels(Color[] c) => _pixels = (Color[])c.Clone();
        public void SetPixels32(Color32[] c) => _pixels = Array.ConvertAll(c, p => (Color)p);
        public Color[] GetPixels() => (Color[])_pixels.Clone();
        public void Apply() { }
        public void Apply(bool updateMips, bool makeNoLongerReadable) { }
    }
    public static class ImageConversion
    {
        /// <summary>Reads the size from a PNG header; the pixels stay blank.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable = false)
        {
            // Data that does not start like a PNG gives false, including JPEG data, which Unity
            // decodes.
            if (data == null || data.Length < 24 || data[0] != 0x89 || data[1] != (byte)'P') return false;
            tex.width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            tex.height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            tex.SetPixels(new Color[tex.width * tex.height]);
            return true;
        }
    }
    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector4 border { get; private set; }
        public static Sprite Create(Texture2D t, Rect r, Vector2 pivot) => new Sprite { texture = t, rect = r };
        public static Sprite Create(Texture2D t, Rect r, Vector2 pivot, float pixelsPerUnit) => new Sprite { texture = t, rect = r };
        public static Sprite Create(Texture2D t, Rect r, Vector2 pivot, float ppu, uint extrude, SpriteMeshType mesh, Vector4 border) =>
            new Sprite { texture = t, rect = r, border = border };
    }
    public struct Vector4
    {
        public float x, y, z, w;
        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    }
    public class Font : Object { }
    public class Material : Object { }

    public sealed class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency == 0 ? 0 : (float)samples / frequency;
        float[] _data;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, _data = new float[lengthSamples * channels] };
        public bool SetData(float[] data, int offset) { Array.Copy(data, 0, _data, offset, Math.Min(data.Length, _data.Length - offset)); return true; }
        public bool GetData(float[] data, int offset) { Array.Copy(_data, offset, data, 0, Math.Min(data.Length, _data.Length - offset)); return true; }
    }
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, spatialBlend;
        public bool playOnAwake = true;
        public bool ignoreListenerPause;
        /// <summary>The clips played so far; nothing is heard.</summary>
        public readonly List<AudioClip> Played = new List<AudioClip>();
        public void PlayOneShot(AudioClip c) => Played.Add(c);
        public void PlayOneShot(AudioClip c, float volumeScale) => Played.Add(c);
        public void Play() => Played.Add(clip);
    }

    public class Collision { public GameObject gameObject; public Collider collider; }
    public class Collider : Component { }
    public struct RaycastHit { public Vector3 point; public Vector3 normal; public Collider collider; public float distance; }
    public class Rigidbody : Component { public Vector3 velocity; }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene { public string name { get; internal set; } public bool IsValid() => name != null; }
    public enum LoadSceneMode { Single, Additive }
    /// <summary>
    /// LoadScene switches the active scene at once and destroys no objects; Unity loads the scene
    /// on a later frame and, in Single mode, destroys the old scene's objects.
    /// </summary>
    public static class SceneManager
    {
        static Scene _active = new Scene { name = "Title" };
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static Scene GetActiveScene() => _active;
        /// <summary>Makes the named scene active and raises sceneLoaded.</summary>
        public static void LoadScene(string name) { _active = new Scene { name = name }; sceneLoaded?.Invoke(_active, LoadSceneMode.Single); }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }
    public class BaseEventData { public GameObject selectedObject; }
    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        public InputButton button;
        public Vector2 position;
    }
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData e); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData e); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData e); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData e); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData e); }
    public sealed class EventSystem : UIBehaviour
    {
        GameObject _selected;
        public static EventSystem current;
        public GameObject currentSelectedGameObject => _selected;
        public void SetSelectedGameObject(GameObject go)
        {
            if (_selected == go) return;
            foreach (var h in _selected?.GetComponentsInChildren<IDeselectHandler>() ?? Array.Empty<IDeselectHandler>()) h.OnDeselect(new BaseEventData());
            _selected = go;
            foreach (var h in go?.GetComponentsInChildren<ISelectHandler>() ?? Array.Empty<ISelectHandler>()) h.OnSelect(new BaseEventData { selectedObject = go });
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public Material material;
        public RectTransform rectTransform => (RectTransform)transform;
        /// <summary>
        /// Sets color at once and ignores the duration and useAlpha; Unity tweens the renderer's
        /// color over time and leaves color unchanged.
        /// </summary>
        public void CrossFadeColor(Color c, float d, bool ignoreTimeScale, bool useAlpha) => color = c;
        public void SetAllDirty() { }
    }
    public class MaskableGraphic : Graphic { }
    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public Sprite sprite;
        public Type type;
        public FillMethod fillMethod;
        public float fillAmount = 1f;
        public int fillOrigin;
        public bool preserveAspect, fillClockwise = true;
        public float pixelsPerUnitMultiplier = 1f;
    }
    public class RawImage : MaskableGraphic { public Texture texture; }

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float colorMultiplier, fadeDuration;
        public static ColorBlock defaultColorBlock => new ColorBlock { normalColor = Color.white, highlightedColor = Color.white, pressedColor = Color.white, selectedColor = Color.white, disabledColor = Color.white, colorMultiplier = 1, fadeDuration = 0.1f };
    }
    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode;
        public Selectable selectOnUp, selectOnDown, selectOnLeft, selectOnRight;
        public bool wrapAround;
        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }
    public class Selectable : UIBehaviour
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        public Transition transition = Transition.ColorTint;
        public Graphic targetGraphic;
        public ColorBlock colors = ColorBlock.defaultColorBlock;
        public Navigation navigation = Navigation.defaultNavigation;
        public bool interactable = true;
        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }
        public virtual void Select() => EventSystem.current?.SetSelectedGameObject(gameObject);
    }
    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
        /// <summary>What a pointer click does: invokes onClick when the button is active and interactable.</summary>
        public void Press() { if (isActiveAndEnabled && interactable) onClick.Invoke(); }
    }
    public class LayoutGroup : UIBehaviour
    {
        public RectOffset padding = new RectOffset();
        public TextAnchor childAlignment;
    }
    public sealed class RectOffset { public int left, right, top, bottom; public RectOffset() { } public RectOffset(int l, int r, int t, int b) { left = l; right = r; top = t; bottom = b; } }
    public class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        public bool childControlWidth, childControlHeight, childForceExpandWidth, childForceExpandHeight;
    }
    public sealed class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public sealed class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public sealed class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
        public Vector2 cellSize, spacing;
        public Constraint constraint;
        public int constraintCount;
    }
    public sealed class LayoutElement : UIBehaviour { public float preferredWidth, preferredHeight, minWidth, minHeight; public bool ignoreLayout; }
    public sealed class ContentSizeFitter : UIBehaviour { }
    public class Mask : UIBehaviour { public bool showMaskGraphic = true; }
    public class RectMask2D : UIBehaviour { }
    public class Shadow : UIBehaviour { public Color effectColor; public Vector2 effectDistance; }
    public class Outline : Shadow { }
    public sealed class GraphicRaycaster : UIBehaviour { }
    public sealed class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
        public ScaleMode uiScaleMode;
        public ScreenMatchMode screenMatchMode;
        public Vector2 referenceResolution;
        public float matchWidthOrHeight, scaleFactor = 1f;
    }
}

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
}

namespace UnityEngine.UI
{
    public static class LayoutRebuilder
    {
        /// <summary>
        /// Does nothing, so layout groups never position or size their children; Unity computes the
        /// layout here.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}

namespace UnityEngine.TextCore
{
    public struct FaceInfo { public float pointSize, lineHeight; }
}
namespace UnityEngine.TextCore.LowLevel
{
    public enum GlyphRenderMode { SDF, SDFAA, SMOOTH }
}

// Stand-in for Unity's Input System and TextMeshPro, not the real packages: just the members the plug-in
// calls. Keys and buttons are pressed from code (Keyboard.current.Press(Key.J)); a press counts for the
// frame in which it was made. Text objects hold their text and settings and draw nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket,
        Minus, Equals, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu, Escape,
        LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete, CapsLock,
        NumLock, PrintScreen, ScrollLock, Pause, NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus,
        NumpadPeriod, NumpadEquals, Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    }

    public class InputControl
    {
        public string path;
        int _pressedFrame = -1, _releasedFrame = -1;
        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame => _pressedFrame == Time.frameCount;
        public bool wasReleasedThisFrame => _releasedFrame == Time.frameCount;
        // Input that comes between frames is seen by the next frame, as Unity's input update does.
        public void Press() { isPressed = true; _pressedFrame = Time.frameCount + 1; }
        public void Release() { isPressed = false; _releasedFrame = Time.frameCount + 1; }
    }
    public sealed class Vector2Control
    {
        public Vector2 value;
        public Vector2 ReadValue() => value;
    }

    public static class InputControlPath
    {
        public enum HumanReadableStringOptions { None, OmitDevice }
        /// <summary>"&lt;Gamepad&gt;/buttonSouth" reads "buttonSouth" without the device, as asked.</summary>
        public static string ToHumanReadableString(string path, HumanReadableStringOptions options = HumanReadableStringOptions.None)
        {
            int cut = path == null ? -1 : path.IndexOf('/');
            // Without OmitDevice the path comes back unchanged, and a control name is never turned
            // into a display name as the Input System does.
            return options == HumanReadableStringOptions.OmitDevice && cut >= 0 ? path.Substring(cut + 1) : path;
        }
    }

    public class InputDevice { }
    public sealed class Keyboard : InputDevice
    {
        public KeyControl leftArrowKey => this[Key.LeftArrow];
        public KeyControl rightArrowKey => this[Key.RightArrow];
        readonly Dictionary<Key, KeyControl> _keys = new Dictionary<Key, KeyControl>();
        public static Keyboard current { get; set; } = new Keyboard();
        public KeyControl this[Key k] { get { if (!_keys.TryGetValue(k, out var c)) _keys[k] = c = new KeyControl { path = "<Keyboard>/" + k }; return c; } }
        public void Press(Key k) => this[k].Press();
    }
    public sealed class Mouse : InputDevice
    {
        public static Mouse current { get; set; } = new Mouse();
        public InputControl leftButton { get; } = new InputControl { path = "<Mouse>/leftButton" };
        public Vector2Control position { get; } = new Vector2Control();
    }
    public sealed class Gamepad : InputDevice
    {
        public static List<Gamepad> all { get; } = new List<Gamepad>();
        /// <summary>
        /// This gives the first pad added to all, not the one most recently used or added as in the
        /// Input System.
        /// </summary>
        public static Gamepad current => all.FirstOrDefault();
        internal readonly Dictionary<string, InputControl> controls = new Dictionary<string, InputControl>(StringComparer.OrdinalIgnoreCase);
        /// <summary>The button at a path such as "dpad/left".</summary>
        public InputControl Button(string name) { if (!controls.TryGetValue(name, out var c)) controls[name] = c = new InputControl { path = "<Gamepad>/" + name }; return c; }
    }

    public enum InputActionType { Value, Button, PassThrough }
    public enum InputActionChange { ActionEnabled, ActionDisabled, ActionMapEnabled, ActionMapDisabled, ActionStarted, ActionPerformed, ActionCanceled, BoundControlsChanged }

    public struct InputBinding
    {
        public string path, overridePath;
        public bool isComposite, isPartOfComposite;
        public string effectivePath => string.IsNullOrEmpty(overridePath) ? path : overridePath;
    }

    public sealed class InputAction : IDisposable
    {
        public string name { get; }
        public InputActionType type { get; }
        public InputActionMap actionMap { get; internal set; }
        public List<InputBinding> bindings { get; } = new List<InputBinding>();
        public bool enabled { get; private set; }
        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null)
        {
            this.name = name; this.type = type;
            if (binding != null)
            {
                if (!binding.StartsWith("<") || binding.IndexOf('>') < 0) throw new ArgumentException("Invalid binding path '" + binding + "'");
                bindings.Add(new InputBinding { path = binding });
            }
        }
        /// <summary>The keys and the gamepad buttons that the bindings resolve to on the keyboard and connected pads.</summary>
        public IReadOnlyList<InputControl> controls => bindings.SelectMany(b => Resolve(b.effectivePath)).ToList();
        static IEnumerable<InputControl> Resolve(string path)
        {
            const string pad = "<Gamepad>/", keys = "<Keyboard>/";
            if (path.StartsWith(pad, StringComparison.OrdinalIgnoreCase)) return Gamepad.all.Select(g => g.Button(path.Substring(pad.Length)));
            if (path.StartsWith(keys, StringComparison.OrdinalIgnoreCase) && Keyboard.current != null && Enum.TryParse(path.Substring(keys.Length), true, out Key k))
                return new InputControl[] { Keyboard.current[k] };
            return Enumerable.Empty<InputControl>();
        }
        public void Enable() => enabled = true;
        public void Disable() => enabled = false;
        public void Dispose() => enabled = false;
        public bool WasPressedThisFrame() => enabled && controls.Any(c => c.wasPressedThisFrame);
        public bool IsPressed() => enabled && controls.Any(c => c.isPressed);
        /// <summary>
        /// This always gives the type's default, whatever is pressed; the Input System reads the
        /// value of the bound control.
        /// </summary>
        public T ReadValue<T>() => default;
    }
    public sealed class InputActionMap
    {
        public string name { get; }
        public InputActionAsset asset { get; internal set; }
        public List<InputAction> actions { get; } = new List<InputAction>();
        public InputActionMap(string name) { this.name = name; }
    }
    public sealed class InputActionAsset : ScriptableObject
    {
        public List<InputActionMap> actionMaps { get; } = new List<InputActionMap>();
    }

    public static class InputSystem
    {
        public static InputActionAsset actions { get; set; }
        public static event Action<object, InputActionChange> onActionChange;
        /// <summary>
        /// This method is not part of the Input System: in this stub onActionChange fires only when
        /// code calls this, never on Enable, Disable or a press.
        /// </summary>
        public static void RaiseActionChange(object o, InputActionChange c) => onActionChange?.Invoke(o, c);
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public sealed class KeyControl : InputControl { }
}

namespace UnityEngine
{
    public class ScriptableObject : UnityEngine.Object { }
}

namespace TMPro
{
    [Flags] public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32 }
    public enum TextAlignmentOptions { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight, Midline, CenterGeoAligned }
    public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate }
    public enum TextWrappingModes { NoWrap, Normal, PreserveWhitespace, PreserveWhitespaceNoWrap }

    public class TMP_FontAsset : UnityEngine.Object
    {
        public List<TMP_FontAsset> fallbackFontAssetTable = new List<TMP_FontAsset>();
        public Material material = new Material();
        public Texture2D atlasTexture;
        public bool isMultiAtlasTexturesEnabled;
        public float boldStyle, boldSpacing;
        /// <summary>
        /// Every asset made here carries these same metrics instead of ones read from a font.
        /// </summary>
        public UnityEngine.TextCore.FaceInfo faceInfo = new UnityEngine.TextCore.FaceInfo { pointSize = 90f, lineHeight = 110f };
        public static TMP_FontAsset CreateFontAsset(Font font) => font == null ? null : new TMP_FontAsset { name = font.name };
        /// <summary>Reads nothing from the file but its presence; glyphs are not rendered.</summary>
        public static TMP_FontAsset CreateFontAsset(string path, int faceIndex, int samplingPointSize, int atlasPadding,
            UnityEngine.TextCore.LowLevel.GlyphRenderMode renderMode, int atlasWidth, int atlasHeight)
            => System.IO.File.Exists(path) && new System.IO.FileInfo(path).Length > 0 ? new TMP_FontAsset { atlasTexture = new Texture2D(atlasWidth, atlasHeight) } : null;
    }
    public static class TMP_Settings { public static TMP_FontAsset defaultFontAsset { get; set; } = new TMP_FontAsset { name = "Default" }; }

    public sealed class TMP_TextInfo { public int lineCount; public int characterCount; }

    public class TMP_Text : MaskableGraphic
    {
        string _text = "";
        public TMP_TextInfo textInfo { get; } = new TMP_TextInfo();
        public virtual string text { get => _text; set => _text = value ?? ""; }
        public TMP_FontAsset font;
        public float fontSize = 36f, fontSizeMin, fontSizeMax, lineSpacing, characterSpacing;
        public FontStyles fontStyle;
        public TextAlignmentOptions alignment;
        public TextOverflowModes overflowMode;
        public TextWrappingModes textWrappingMode = TextWrappingModes.Normal;
        public bool enableAutoSizing, richText = true, enableWordWrapping = true;
        public Vector4 margin;
        /// <summary>Counts lines from newlines only; the stand-in lays nothing out.</summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        { textInfo.lineCount = _text.Length == 0 ? 0 : _text.Split('\n').Length; textInfo.characterCount = _text.Length; }
        /// <summary>Approximates a width of 0.5 em a character and one line height a line.</summary>
        public Vector2 GetPreferredValues(string t) =>
            new Vector2((t ?? "").Split('\n').Max(l => l.Length) * fontSize * 0.5f, (t ?? "").Split('\n').Length * fontSize);
        public Vector2 GetPreferredValues() => GetPreferredValues(_text);
        /// <summary>
        /// Width and height are ignored, so no wrapping is estimated; TextMeshPro wraps the text to
        /// the given width.
        /// </summary>
        public Vector2 GetPreferredValues(string t, float width, float height) => GetPreferredValues(t);
        public Bounds textBounds => new Bounds(Vector3.zero, GetPreferredValues());
        public float outlineWidth;
        public Color outlineColor;
        public float preferredWidth => GetPreferredValues().x;
        public float preferredHeight => GetPreferredValues().y;
    }
    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public sealed class SubmitEvent : UnityEngine.Events.UnityEvent<string> { }
        public sealed class OnChangeEvent : UnityEngine.Events.UnityEvent<string> { }
        string _text = "";
        public TMP_Text textComponent;
        public Graphic placeholder;
        public RectTransform textViewport;
        public LineType lineType;
        public int characterLimit;
        public Color caretColor, selectionColor;
        public bool isFocused { get; private set; }
        public bool onFocusSelectAll = true, restoreOriginalTextOnEscape = true, customCaretColor;
        public TMP_FontAsset fontAsset;
        public void SetTextWithoutNotify(string v) { _text = v ?? ""; if (textComponent != null) textComponent.text = _text; }
        public OnChangeEvent onValueChanged { get; } = new OnChangeEvent();
        public SubmitEvent onSubmit { get; } = new SubmitEvent();
        public string text
        {
            get => _text;
            set { var v = value ?? ""; if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit); if (v == _text) return; _text = v; if (textComponent != null) textComponent.text = v; onValueChanged.Invoke(v); }
        }
        /// <summary>
        /// Focus is set at once here; TextMeshPro's input field takes focus on a later update.
        /// </summary>
        public void ActivateInputField() => isFocused = true;
        public void DeactivateInputField() => isFocused = false;
    }
}

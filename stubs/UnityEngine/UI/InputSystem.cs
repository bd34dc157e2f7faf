// Stand-in for the Unity Input System package (see README.md): the keyboard, its keys, and input
// actions bound to keys. The stand-in host presses keys with Keyboard.Press; the actions read them.
using System;
using System.Collections;
using System.Collections.Generic;
using StandIn;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Holds fewer keys than the Input System's Key enum (no numpad or meta keys, among others), so
    /// a key missing here can be neither pressed nor bound.
    /// </summary>
    public enum Key
    {
        None = 0,
        Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash,
        LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl,
        Escape, LeftArrow, RightArrow, UpArrow, DownArrow, Backspace,
        PageDown, PageUp, Home, End, Insert, Delete, CapsLock,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    /// <summary>One control of a device, named as in binding paths ("&lt;Keyboard&gt;/space").</summary>
    public abstract class InputControl
    {
        public string name { get; protected set; }
        public InputDevice device { get; protected set; }
        public string path => "/" + (device != null ? device.name : "") + "/" + name;
        public override string ToString() => path;
    }

    public abstract class InputDevice : InputControl
    {
        /// <summary>The device's control with this name (as after the slash of a binding path), or null.</summary>
        public abstract InputControl GetChildControl(string controlName);
    }

    /// <summary>
    /// The keyboard. The stand-in host presses a key with <see cref="Press(Key)"/>: the key is down
    /// during the frame it was pressed in (Time.frameCount) and the next one, which is the frame that
    /// sees it as "pressed this frame"; the frame after that sees it released (<see cref="Hold"/> keeps it down longer).
    /// </summary>
    public class Keyboard : InputDevice
    {
        /// <summary>
        /// current always returns this one keyboard, where Unity's Keyboard.current is null when no
        /// keyboard is present.
        /// </summary>
        static readonly Keyboard s_Current = new Keyboard();
        static readonly Dictionary<Key, int> s_PressedAt = new Dictionary<Key, int>();

        readonly Dictionary<Key, KeyControl> m_Keys = new Dictionary<Key, KeyControl>();
        readonly Dictionary<string, KeyControl> m_ByName = new Dictionary<string, KeyControl>(StringComparer.OrdinalIgnoreCase);

        public static Keyboard current => s_Current;

        Keyboard()
        {
            name = "Keyboard";
            device = this;
            foreach (Key k in Enum.GetValues(typeof(Key)))
            {
                if (k == Key.None) continue;
                var control = new KeyControl(this, k, ControlName(k));
                m_Keys[k] = control;
                m_ByName[control.name] = control;
            }
        }

        /// <summary>Digit5 is "5", LeftCtrl is "leftCtrl", A is "a".</summary>
        static string ControlName(Key k)
        {
            string s = k.ToString();
            if (s.StartsWith("Digit", StringComparison.Ordinal)) return s.Substring(5);
            return char.ToLowerInvariant(s[0]) + s.Substring(1);
        }

        // ------------------------------------------------------------ pressing (stand-in host)

        /// <summary>Stand-in host: presses the key now, held until the end of the next frame.</summary>
        public static void Press(Key key)
        {
            if (key == Key.None) return;
            s_PressedAt[key] = Time.frameCount;
            s_HeldFrames.Remove(key);
            Report.Say("input", "key " + s_Current[key].name + " pressed");
        }

        static readonly Dictionary<Key, int> s_HeldFrames = new Dictionary<Key, int>();

        /// <summary>Stand-in host: presses the named key and keeps it down for this many seconds.</summary>
        public static void Hold(string keyName, float seconds)
        {
            Key key = KeyNamed(keyName);
            s_PressedAt[key] = Time.frameCount;
            s_HeldFrames[key] = (int)Math.Round(seconds / StandIn.Engine.FrameTime);
            Report.Say("input", "key " + s_Current[key].name + " held for " + seconds + "s");
        }

        static int Held(Key key) => s_HeldFrames.TryGetValue(key, out int n) ? n : 0;

        /// <summary>Stand-in host: presses the key named as in binding paths ("5", "space", "e") or as in <see cref="Key"/>.</summary>
        public static void Press(string keyName) => Press(KeyNamed(keyName));

        static Key KeyNamed(string keyName)
        {
            Key key;
            if (!TryParseKey(keyName, out key)) throw new ArgumentException("no key named '" + keyName + "'");
            return key;
        }

        public static bool TryParseKey(string keyName, out Key key)
        {
            key = Key.None;
            if (string.IsNullOrEmpty(keyName)) return false;
            KeyControl control;
            if (s_Current.m_ByName.TryGetValue(keyName.Trim(), out control)) { key = control.keyCode; return true; }
            return Enum.TryParse(keyName.Trim(), true, out key) && key != Key.None;
        }

        /// <summary>Forgets every press (between test cases).</summary>
        public static void ReleaseAll() { s_PressedAt.Clear(); s_HeldFrames.Clear(); }

        /// <summary>The frame the key was last pressed in; a press from before the clock was reset is forgotten.</summary>
        static bool PressedAt(Key key, int frame, out int at)
        {
            if (!s_PressedAt.TryGetValue(key, out at)) return false;
            if (frame >= at) return true;
            s_PressedAt.Remove(key);
            return false;
        }

        /// <summary>
        /// The press edge comes a frame after the key goes down, unlike Unity, where isPressed and
        /// wasPressedThisFrame turn true in the same frame. Press at frame 10 gives isPressed in
        /// frames 10 and 11, wasPressedThisFrame in 11 and wasReleasedThisFrame in 12. Hold adds
        /// its frame count to the last two of these, so with 3 held frames isPressed lasts to frame
        /// 14 and the release edge falls on 15.
        /// </summary>
        internal static bool Down(Key key, int frame) => PressedAt(key, frame, out int at) && frame <= at + 1 + Held(key);
        internal static bool DownEdge(Key key, int frame) => PressedAt(key, frame, out int at) && frame == at + 1;
        internal static bool UpEdge(Key key, int frame) => PressedAt(key, frame, out int at) && frame == at + 2 + Held(key);

        // ------------------------------------------------------------ controls

        public KeyControl this[Key key]
        {
            get
            {
                KeyControl c;
                if (!m_Keys.TryGetValue(key, out c)) throw new ArgumentOutOfRangeException(nameof(key));
                return c;
            }
        }

        public override InputControl GetChildControl(string controlName)
        {
            KeyControl c;
            return controlName != null && m_ByName.TryGetValue(controlName, out c) ? c : null;
        }

        public KeyControl spaceKey => this[Key.Space];
        public KeyControl enterKey => this[Key.Enter];
        public KeyControl tabKey => this[Key.Tab];
        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl backspaceKey => this[Key.Backspace];
        public KeyControl leftShiftKey => this[Key.LeftShift];
        public KeyControl rightShiftKey => this[Key.RightShift];
        public KeyControl leftCtrlKey => this[Key.LeftCtrl];
        public KeyControl rightCtrlKey => this[Key.RightCtrl];
        public KeyControl leftAltKey => this[Key.LeftAlt];
        public KeyControl rightAltKey => this[Key.RightAlt];
        public KeyControl upArrowKey => this[Key.UpArrow];
        public KeyControl downArrowKey => this[Key.DownArrow];
        public KeyControl leftArrowKey => this[Key.LeftArrow];
        public KeyControl rightArrowKey => this[Key.RightArrow];
        public KeyControl digit1Key => this[Key.Digit1];
        public KeyControl digit2Key => this[Key.Digit2];
        public KeyControl digit3Key => this[Key.Digit3];
        public KeyControl digit4Key => this[Key.Digit4];
        public KeyControl digit5Key => this[Key.Digit5];
        public KeyControl digit6Key => this[Key.Digit6];
        public KeyControl digit7Key => this[Key.Digit7];
        public KeyControl digit8Key => this[Key.Digit8];
        public KeyControl digit9Key => this[Key.Digit9];
        public KeyControl digit0Key => this[Key.Digit0];
        public KeyControl aKey => this[Key.A];
        public KeyControl bKey => this[Key.B];
        public KeyControl cKey => this[Key.C];
        public KeyControl dKey => this[Key.D];
        public KeyControl eKey => this[Key.E];
        public KeyControl fKey => this[Key.F];
        public KeyControl gKey => this[Key.G];
        public KeyControl hKey => this[Key.H];
        public KeyControl iKey => this[Key.I];
        public KeyControl jKey => this[Key.J];
        public KeyControl kKey => this[Key.K];
        public KeyControl lKey => this[Key.L];
        public KeyControl mKey => this[Key.M];
        public KeyControl nKey => this[Key.N];
        public KeyControl oKey => this[Key.O];
        public KeyControl pKey => this[Key.P];
        public KeyControl qKey => this[Key.Q];
        public KeyControl rKey => this[Key.R];
        public KeyControl sKey => this[Key.S];
        public KeyControl tKey => this[Key.T];
        public KeyControl uKey => this[Key.U];
        public KeyControl vKey => this[Key.V];
        public KeyControl wKey => this[Key.W];
        public KeyControl xKey => this[Key.X];
        public KeyControl yKey => this[Key.Y];
        public KeyControl zKey => this[Key.Z];
    }

    // ---------------------------------------------------------------- actions

    public enum InputActionType { Value = 0, Button = 1, PassThrough = 2 }

    /// <summary>One binding of an action: a control path, or a part of a composite (e.g. "up" of a 2D vector).</summary>
    public struct InputBinding
    {
        public string name;
        public string path;
        public string overridePath;
        public bool isComposite;
        public bool isPartOfComposite;

        public string effectivePath => !string.IsNullOrEmpty(overridePath) ? overridePath : path;

        public override string ToString() => (isPartOfComposite ? name + ":" : "") + effectivePath;
    }

    /// <summary>A named input read through its bindings; off until enabled.</summary>
    public class InputAction
    {
        readonly List<InputBinding> m_Bindings = new List<InputBinding>();

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null)
        {
            this.name = name ?? "";
            this.type = type;
            if (!string.IsNullOrEmpty(binding)) AddBinding(binding);
        }

        public string name { get; }
        public InputActionType type { get; }
        public InputActionMap actionMap { get; internal set; }
        public IReadOnlyList<InputBinding> bindings => m_Bindings;

        bool m_Enabled;
        public bool enabled => m_Enabled && (actionMap == null || actionMap.enabled);

        /// <summary>
        /// Enabling one action enables its whole map and so every sibling action, where Unity
        /// enables just this action. Disable clears only this action and leaves actionMap.enabled
        /// true.
        /// </summary>
        public void Enable() { m_Enabled = true; if (actionMap != null && !actionMap.enabled) actionMap.Enable(); }
        public void Disable() => m_Enabled = false;
        internal void SetEnabled(bool on) => m_Enabled = on;

        public InputAction AddBinding(string path)
        {
            m_Bindings.Add(new InputBinding { path = path });
            return this;
        }

        /// <summary>A composite such as "2DVector"; its parts ("up", "down", "left", "right") are added with With.</summary>
        public CompositeSyntax AddCompositeBinding(string composite)
        {
            m_Bindings.Add(new InputBinding { path = composite, isComposite = true });
            return new CompositeSyntax(this);
        }

        public struct CompositeSyntax
        {
            readonly InputAction m_Action;
            internal CompositeSyntax(InputAction action) { m_Action = action; }

            public CompositeSyntax With(string part, string path)
            {
                m_Action.m_Bindings.Add(new InputBinding { name = part, path = path, isPartOfComposite = true });
                return this;
            }
        }

        /// <summary>The key a binding path names on the keyboard ("&lt;Keyboard&gt;/space"), or null.</summary>
        static KeyControl KeyOf(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            int slash = path.LastIndexOf('/');
            if (slash < 0) return null;
            string device = path.Substring(0, slash).Trim('/', '<', '>');
            if (!string.Equals(device, "Keyboard", StringComparison.OrdinalIgnoreCase)) return null;
            return Keyboard.current.GetChildControl(path.Substring(slash + 1)) as KeyControl;
        }

        /// <summary>
        /// Only keyboard paths such as "&lt;Keyboard&gt;/space" take part here; a binding to any
        /// other device never reads as pressed.
        /// </summary>
        bool AnyKey(Func<KeyControl, bool> test)
        {
            if (!enabled) return false;
            foreach (var b in m_Bindings)
            {
                if (b.isComposite) continue;
                var key = KeyOf(b.effectivePath);
                if (key != null && test(key)) return true;
            }
            return false;
        }

        public bool IsPressed() => AnyKey(k => k.isPressed);
        public bool WasPressedThisFrame() => AnyKey(k => k.wasPressedThisFrame);
        public bool WasReleasedThisFrame() => AnyKey(k => k.wasReleasedThisFrame);
        public bool triggered => WasPressedThisFrame();

        /// <summary>A button reads 1 while held; a 2D composite adds up its held directions.</summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            if (!enabled) return default(TValue);
            object value = null;
            if (typeof(TValue) == typeof(Vector2))
            {
                Vector2 v = Vector2.zero;
                foreach (var b in m_Bindings)
                {
                    if (!b.isPartOfComposite) continue;
                    var key = KeyOf(b.effectivePath);
                    if (key == null || !key.isPressed) continue;
                    switch ((b.name ?? "").ToLowerInvariant())
                    {
                        case "up": v.y += 1f; break;
                        case "down": v.y -= 1f; break;
                        case "left": v.x -= 1f; break;
                        case "right": v.x += 1f; break;
                    }
                }
                value = v;
            }
            else if (typeof(TValue) == typeof(float)) value = IsPressed() ? 1f : 0f;
            else if (typeof(TValue) == typeof(bool)) value = IsPressed();
            return value != null ? (TValue)value : default(TValue);
        }

        public override string ToString() => (actionMap != null ? actionMap.name + "/" : "") + name;
    }

    public class InputActionMap
    {
        readonly List<InputAction> m_Actions = new List<InputAction>();

        public InputActionMap(string name = null) { this.name = name ?? ""; }

        public string name { get; }
        public InputActionAsset asset { get; internal set; }
        public IReadOnlyList<InputAction> actions => m_Actions;
        public bool enabled { get; private set; }

        public InputAction AddAction(string name, InputActionType type = InputActionType.Value, string binding = null)
        {
            var action = new InputAction(name, type, binding) { actionMap = this };
            m_Actions.Add(action);
            return action;
        }

        public InputAction FindAction(string actionName)
        {
            foreach (var a in m_Actions)
                if (string.Equals(a.name, actionName, StringComparison.OrdinalIgnoreCase)) return a;
            return null;
        }

        public void Enable()
        {
            enabled = true;
            foreach (var a in m_Actions) a.SetEnabled(true);
        }

        public void Disable()
        {
            enabled = false;
            foreach (var a in m_Actions) a.SetEnabled(false);
        }
    }

    /// <summary>A set of action maps; enumerating it walks every action of every map.</summary>
    public class InputActionAsset : ScriptableObject, IEnumerable<InputAction>
    {
        readonly List<InputActionMap> m_Maps = new List<InputActionMap>();

        public IReadOnlyList<InputActionMap> actionMaps => m_Maps;

        public InputActionMap AddActionMap(string mapName)
        {
            var map = new InputActionMap(mapName) { asset = this };
            m_Maps.Add(map);
            return map;
        }

        public InputActionMap FindActionMap(string mapName)
        {
            foreach (var m in m_Maps)
                if (string.Equals(m.name, mapName, StringComparison.OrdinalIgnoreCase)) return m;
            return null;
        }

        /// <summary>"Map/Action" or just "Action".</summary>
        public InputAction FindAction(string actionNameOrId)
        {
            if (string.IsNullOrEmpty(actionNameOrId)) return null;
            int slash = actionNameOrId.IndexOf('/');
            if (slash >= 0) return FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1));
            foreach (var m in m_Maps)
            {
                var a = m.FindAction(actionNameOrId);
                if (a != null) return a;
            }
            return null;
        }

        public void Enable() { foreach (var m in m_Maps) m.Enable(); }
        public void Disable() { foreach (var m in m_Maps) m.Disable(); }

        public IEnumerator<InputAction> GetEnumerator()
        {
            foreach (var m in m_Maps)
                foreach (var a in m.actions)
                    yield return a;
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    /// <summary>A control that is either down or up.</summary>
    public abstract class ButtonControl : InputControl
    {
        public abstract bool isPressed { get; }
        public abstract bool wasPressedThisFrame { get; }
        public abstract bool wasReleasedThisFrame { get; }
        public float ReadValue() => isPressed ? 1f : 0f;
    }

    /// <summary>One key of the keyboard, down as <see cref="Keyboard.Press(Key)"/> says.</summary>
    public class KeyControl : ButtonControl
    {
        internal KeyControl(Keyboard keyboard, Key key, string controlName)
        {
            device = keyboard;
            keyCode = key;
            name = controlName;
        }

        public Key keyCode { get; }

        public override bool isPressed => Keyboard.Down(keyCode, Time.frameCount);
        public override bool wasPressedThisFrame => Keyboard.DownEdge(keyCode, Time.frameCount);
        public override bool wasReleasedThisFrame => Keyboard.UpEdge(keyCode, Time.frameCount);
    }
}

namespace UnityEngine.InputSystem.UI
{
    /// <summary>Feeds the input system to the UI; the stand-in UI takes no pointer or navigation input.</summary>
    public class InputSystemUIInputModule : UnityEngine.EventSystems.UIBehaviour
    {
        public InputActionAsset actionsAsset { get; set; }
    }
}

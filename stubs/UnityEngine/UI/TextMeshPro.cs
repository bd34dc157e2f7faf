// Stand-in for the TextMeshPro text package and the engine's TextCore (see README.md): text
// components that hold what the code sets and report each new text; nothing is drawn.
using StandIn;

namespace UnityEngine.TextCore
{
    /// <summary>A font face's metrics, as far as a font asset names them.</summary>
    public struct FaceInfo
    {
        public string familyName;
        public float pointSize;
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.UI;

    public enum TextAlignmentOptions
    {
        TopLeft, Top, TopRight,
        Left, Center, Right,
        BottomLeft, Bottom, BottomRight
    }

    public enum TextWrappingModes { NoWrap = 0, Normal = 1 }

    public class TMP_FontAsset : ScriptableObject
    {
        public UnityEngine.TextCore.FaceInfo faceInfo;
    }

    public static class TMP_Settings
    {
        static TMP_FontAsset s_Default;

        /// <summary>The font used when none is given; one plain asset made on first use.</summary>
        public static TMP_FontAsset defaultFontAsset
        {
            get
            {
                if (s_Default == null)
                {
                    s_Default = (TMP_FontAsset)ScriptableObject.CreateInstance(typeof(TMP_FontAsset));
                    s_Default.name = "Default SDF";
                    s_Default.faceInfo = new UnityEngine.TextCore.FaceInfo { familyName = "Default", pointSize = 90f };
                }
                return s_Default;
            }
        }
    }

    /// <summary>A text: the string, its font and how it is laid out.</summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        string m_Text = "";

        public string text
        {
            get => m_Text;
            set
            {
                value = value ?? "";
                if (value == m_Text) return;
                m_Text = value;
                SetVerticesDirty();
                Transform up = transform != null ? transform.parent : null;
                Report.Say("text", "'" + name + "'" + (up != null ? " under '" + up.name + "'" : "") +
                                   " shows \"" + value.Replace("\n", " / ") + "\"");
            }
        }

        public void SetText(string sourceText) => text = sourceText;

        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public bool enableAutoSizing { get; set; }
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        public float outlineWidth { get; set; }
        public Color32 outlineColor { get; set; } = new Color32(0, 0, 0, 255);
    }

    /// <summary>Text placed in the world.</summary>
    public class TextMeshPro : TMP_Text
    {
    }

    /// <summary>Text on a canvas.</summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }
}

// Stand-in for Unity's UI package (UnityEngine.UI) and TextMesh Pro (TMPro): components that hold
// their values. There is no layout engine and nothing is drawn.
using UnityEngine;

namespace UnityEngine.UI
{
    public sealed class Image : MonoBehaviour
    {
    }

    public sealed class LayoutElement : MonoBehaviour
    {
        public float preferredHeight { get; set; } = -1f;
        public float minHeight { get; set; } = -1f;
    }

    public sealed class VerticalLayoutGroup : MonoBehaviour
    {
        public float spacing { get; set; }
    }

    public static class LayoutRebuilder
    {
        /// <summary>No layout engine here: the sizes set on the components are final.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}

namespace TMPro
{
    public enum TextOverflowModes
    {
        Overflow,
        Ellipsis,
    }

    public sealed class TextMeshPro : MonoBehaviour
    {
        public string text { get; set; } = string.Empty;
        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public bool enableAutoSizing { get; set; }
        public bool enableWordWrapping { get; set; } = true;
        public TextOverflowModes overflowMode { get; set; }
        public RectTransform rectTransform => (RectTransform)transform;
    }
}

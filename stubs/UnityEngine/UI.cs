// Stand-in for Unity's UI components (UnityEngine.UI): their settings only; nothing is drawn or laid out.
namespace UnityEngine.UI
{
    public class RawImage : MonoBehaviour
    {
        public Texture texture;
        public Color color;
    }

    public class GridLayoutGroup : MonoBehaviour
    {
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
        public Constraint constraint;
        public int constraintCount;
        public Vector2 cellSize;
        public Vector2 spacing;
        public RectOffset padding = new RectOffset();
    }

    public class LayoutElement : MonoBehaviour
    {
        public float preferredHeight;
        public float minHeight;
    }

    public static class LayoutRebuilder
    {
        /// <summary>No layout engine stands in: sizes stay as set.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}

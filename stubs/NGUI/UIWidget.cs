// Stand-in for NGUI's UIWidget: the base of every drawn NGUI element. Nothing is drawn; colour, depth, size, pivot and
// the draw call its panel put it in are kept as state, and its corners are worked out from its transform.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    public Color color = Color.white;
    public int depth;
    public Pivot pivot = Pivot.Center;
    public float aspectRatio = 1f;
    public int width = 100;
    public int height = 100;

    // Set by the UIPanel above it each frame.
    [System.NonSerialized] public UIDrawCall drawCall;

    public void SetDimensions(int w, int h)
    {
        width = w;
        height = h;
    }

    // Bottom-left, top-left, top-right, bottom-right, in world space.
    public Vector3[] worldCorners
    {
        get
        {
            float x0 = -((int)pivot % 3) * 0.5f * width;
            float y0 = -(1f - ((int)pivot / 3) * 0.5f) * height;
            float x1 = x0 + width;
            float y1 = y0 + height;
            Transform t = transform;
            return new Vector3[]
            {
                t.TransformPoint(new Vector3(x0, y0, 0f)),
                t.TransformPoint(new Vector3(x0, y1, 0f)),
                t.TransformPoint(new Vector3(x1, y1, 0f)),
                t.TransformPoint(new Vector3(x1, y0, 0f)),
            };
        }
    }
}

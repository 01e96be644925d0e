// Stand-in for NGUI's NGUITools: BringForward raises every widget under an object above the others, as NGUI's
// AdjustDepth does.
using UnityEngine;

public static class NGUITools
{
    public static void BringForward(GameObject go)
    {
        foreach (UIWidget widget in go.GetComponentsInChildren<UIWidget>(true))
        {
            widget.depth += 1000;
        }
    }
}

// Stand-in for NGUI's UIPanel: after each frame it batches the active widgets below it into draw calls in depth order
// (one draw call a widget here, as nothing shares a material), as NGUI does in LateUpdate.
using System.Linq;
using UnityEngine;

public class UIPanel : MonoBehaviour
{
    public int startingRenderQueue = 3000;

    [System.NonSerialized] public BetterList<UIDrawCall> drawCalls = new BetterList<UIDrawCall>();

    private void LateUpdate()
    {
        drawCalls.Clear();
        foreach (UIWidget widget in GetComponentsInChildren<UIWidget>().OrderBy(w => w.depth))
        {
            widget.drawCall = null;
            if (widget.enabled)
            {
                widget.drawCall = new UIDrawCall();
                drawCalls.Add(widget.drawCall);
            }
        }
    }
}

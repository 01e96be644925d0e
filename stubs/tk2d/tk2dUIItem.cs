// Stand-in for 2D Toolkit's tk2dUIItem: a pressable UI item raising OnDown, OnUp, OnClick (+OnClickUIItem) and OnRelease.
// SimulateClick is the host's way to click it: a press and release over the item, in 2D Toolkit's order.
using System;
using UnityEngine;

public class tk2dUIItem : MonoBehaviour
{
    public event Action OnDown;
    public event Action OnUp;
    public event Action OnClick;
    public event Action OnRelease;
    public event Action<tk2dUIItem> OnClickUIItem;

    private tk2dUITouch _touch;

    public tk2dUITouch Touch
    {
        get { return _touch; }
    }

    public void Press(tk2dUITouch touch, tk2dUIItem sentFromChild)
    {
        _touch = touch;
        if (enabled && OnDown != null)
        {
            OnDown();
        }
    }

    // Host-facing: false when the item cannot be clicked (inactive or disabled).
    public bool SimulateClick(Vector2 screenPosition = default(Vector2))
    {
        if (!enabled || !gameObject.activeInHierarchy)
        {
            return false;
        }
        Press(new tk2dUITouch { position = screenPosition }, null);
        if (OnUp != null)
        {
            OnUp();
        }
        if (OnClick != null)
        {
            OnClick();
        }
        if (OnClickUIItem != null)
        {
            OnClickUIItem(this);
        }
        if (OnRelease != null)
        {
            OnRelease();
        }
        return true;
    }
}

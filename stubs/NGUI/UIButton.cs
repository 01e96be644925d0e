// Stand-in for NGUI's UIButton: a click runs its onClick list while the button is enabled; SimulateClick is the host's
// way to click it (it sends OnClick to every component of the object, as NGUI's UICamera does).
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
    public List<EventDelegate> onClick = new List<EventDelegate>();

    // In NGUI this is the button's collider: a disabled button takes no clicks at all.
    [SerializeField] private bool _colliderEnabled = true;

    public bool isEnabled
    {
        get { return enabled && _colliderEnabled; }
        set { _colliderEnabled = value; }
    }

    private void OnClick()
    {
        if (isEnabled)
        {
            EventDelegate.Execute(onClick);
        }
    }

    // Host-facing: a press and release on the button. False when the button cannot be clicked (inactive or disabled).
    public bool SimulateClick()
    {
        if (!gameObject.activeInHierarchy || !_colliderEnabled)
        {
            return false;
        }
        gameObject.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        return true;
    }
}

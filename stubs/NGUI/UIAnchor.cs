// Stand-in for NGUI's UIAnchor: keeps an object at a side of the screen; with no screen to fit, only its setting is kept.
using UnityEngine;

public class UIAnchor : MonoBehaviour
{
    public bool runOnlyOnce = true;
}

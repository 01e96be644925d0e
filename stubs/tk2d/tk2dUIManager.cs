// Stand-in for 2D Toolkit's tk2dUIManager: holds the camera the tk2d UI is seen through (clicks come from the host
// through tk2dUIItem.SimulateClick, not from ray casts).
using UnityEngine;

public class tk2dUIManager : MonoBehaviour
{
    public Camera UICamera;
}

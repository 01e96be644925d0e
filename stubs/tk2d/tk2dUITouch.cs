// Stand-in for 2D Toolkit's tk2dUITouch: the touch that pressed a tk2dUIItem (its screen position).
using UnityEngine;

public struct tk2dUITouch
{
    public Vector2 position;
}

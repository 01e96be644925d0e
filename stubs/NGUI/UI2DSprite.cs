// Stand-in for NGUI's UI2DSprite: a widget showing a Unity Sprite (kept as set, not drawn).
using UnityEngine;

public class UI2DSprite : UIWidget
{
    public Sprite sprite2D;
}

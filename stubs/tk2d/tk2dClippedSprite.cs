// Stand-in for 2D Toolkit's tk2dClippedSprite: a sprite shown only up to its clip rectangle's top-right corner (0..1).
using UnityEngine;

public class tk2dClippedSprite : tk2dBaseSprite
{
    public Vector2 clipTopRight = Vector2.one;
}

// Stand-in for 2D Toolkit's tk2dSpriteDefinition: one sprite of a collection. The art is blank: its UVs cover the whole
// (placeholder) texture and it is not flipped unless the host says so.
using UnityEngine;

public class tk2dSpriteDefinition
{
    public enum FlipMode { None, Tk2d }

    public string name;
    public Vector2[] uvs = { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) };
    public FlipMode flipped = FlipMode.None;
}

// Stand-in for NGUI's UITexture: a widget showing a texture (kept as set, not drawn).
using UnityEngine;

public class UITexture : UIWidget
{
    public Texture mainTexture;
}

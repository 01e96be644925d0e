// Stand-in for NGUI's UISprite: a widget showing the named sprite of an atlas (blank art; the names are kept).
using UnityEngine;

public class UISprite : UIWidget
{
    public UIAtlas atlas;
    public string spriteName;

    public UISpriteData GetAtlasSprite()
    {
        return atlas != null ? atlas.GetSprite(spriteName) : null;
    }
}

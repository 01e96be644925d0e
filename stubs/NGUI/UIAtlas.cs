// Stand-in for NGUI's UIAtlas: the sprite list of an atlas. The art is blank, so an atlas with no data still answers
// names: a sprite name it does not know is added as a square placeholder. Serializable, so that a prefab's atlas field
// (an asset reference in Unity) survives Instantiate.
using System.Collections.Generic;

[System.Serializable]
public class UIAtlas
{
    public List<UISpriteData> spriteList = new List<UISpriteData>();

    public UISpriteData GetSprite(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }
        foreach (UISpriteData sprite in spriteList)
        {
            if (sprite.name == name)
            {
                return sprite;
            }
        }
        UISpriteData added = new UISpriteData { name = name };
        spriteList.Add(added);
        return added;
    }
}

// Stand-in for 2D Toolkit's tk2dSpriteCollectionData: the sprites of a collection, by id. A collection with no data
// still answers names: a name it does not know is added as a new sprite, and an id past the end gets unnamed sprites.
using System;

public class tk2dSpriteCollectionData
{
    public tk2dSpriteDefinition[] spriteDefinitions = new tk2dSpriteDefinition[0];

    public int GetSpriteIdByName(string name)
    {
        for (int i = 0; i < spriteDefinitions.Length; i++)
        {
            if (spriteDefinitions[i] != null && spriteDefinitions[i].name == name)
            {
                return i;
            }
        }
        Array.Resize(ref spriteDefinitions, spriteDefinitions.Length + 1);
        spriteDefinitions[spriteDefinitions.Length - 1] = new tk2dSpriteDefinition { name = name };
        return spriteDefinitions.Length - 1;
    }

    internal tk2dSpriteDefinition GetDefinition(int id)
    {
        id = Math.Max(id, 0);
        if (id >= spriteDefinitions.Length)
        {
            Array.Resize(ref spriteDefinitions, id + 1);
        }
        if (spriteDefinitions[id] == null)
        {
            spriteDefinitions[id] = new tk2dSpriteDefinition { name = "" };
        }
        return spriteDefinitions[id];
    }
}

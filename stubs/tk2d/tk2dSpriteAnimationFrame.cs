// Stand-in for 2D Toolkit's tk2dSpriteAnimationFrame: one frame of a clip, a sprite of a collection.
[System.Serializable]
public class tk2dSpriteAnimationFrame
{
    public tk2dSpriteCollectionData spriteCollection;
    public int spriteId;
}

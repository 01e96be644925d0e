// Stand-in for 2D Toolkit's tk2dBaseSprite: the base of tk2dSprite, tk2dClippedSprite and tk2dTiledSprite. Nothing is
// drawn; the collection, sprite id, colour and scale are kept as state (a sprite with no collection gets an empty one).
using UnityEngine;

public abstract class tk2dBaseSprite : MonoBehaviour
{
    public Color color = Color.white;
    public Vector3 scale = Vector3.one;

    [SerializeField] private tk2dSpriteCollectionData _collection;
    [SerializeField] private int _spriteId;

    public tk2dSpriteCollectionData Collection
    {
        get
        {
            if (_collection == null)
            {
                _collection = new tk2dSpriteCollectionData();
            }
            return _collection;
        }
    }

    public int spriteId
    {
        get { return _spriteId; }
        set { _spriteId = value; }
    }

    public tk2dSpriteDefinition CurrentSprite
    {
        get { return Collection.GetDefinition(_spriteId); }
    }

    public tk2dSpriteDefinition GetCurrentSpriteDef()
    {
        return CurrentSprite;
    }

    public void SetSprite(string spriteName)
    {
        _spriteId = Collection.GetSpriteIdByName(spriteName);
    }

    public void SetSprite(tk2dSpriteCollectionData newCollection, string spriteName)
    {
        if (newCollection != null)
        {
            _collection = newCollection;
        }
        SetSprite(spriteName);
    }

    public void SetSprite(tk2dSpriteCollectionData newCollection, int newSpriteId)
    {
        if (newCollection != null)
        {
            _collection = newCollection;
        }
        _spriteId = newSpriteId;
    }

    // 2D Toolkit rebuilds the mesh here; with nothing drawn, the state above is already current.
    public virtual void ForceBuild()
    {
    }
}

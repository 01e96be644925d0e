/*
 * Keeps a tiled sprite's starting dimensions so Reset can restore them. It also measures the
 * renderer's unscaled size once and caches it.
 */
using UnityEngine;

public class Scream : MonoBehaviour
{
    private Vector3 _initialSize;
    private Vector2 _initialSpriteDimensions;
    private bool _hasInitialSize;
    private tk2dTiledSprite _sprite;

    void Awake()
    {
        _sprite = GetComponent<tk2dTiledSprite>();
        _initialSpriteDimensions = _sprite.dimensions;
    }

    /// <summary>
    /// On the first call the bounds are divided per axis by local scale, so a width of 4 at x scale
    /// 2 gives 2. Later calls return the cached value.
    /// </summary>
    public Vector3 GetInitialSize()
    {
        if (!_hasInitialSize)
        {
            _hasInitialSize = true;
            _initialSize = renderer.bounds.size;
            _initialSize.x /= transform.localScale.x;
            _initialSize.y /= transform.localScale.y;
            _initialSize.z /= transform.localScale.z;
        }
        return _initialSize;
    }

    public void Reset()
    {
        _sprite.dimensions = _initialSpriteDimensions;
    }
}

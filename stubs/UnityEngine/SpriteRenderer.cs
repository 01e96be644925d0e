// Stand-in for UnityEngine.SpriteRenderer: a Renderer (nothing is drawn).
namespace UnityEngine
{
    public class SpriteRenderer : Renderer
    {
    }
}

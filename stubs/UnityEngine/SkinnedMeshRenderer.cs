// Stand-in for UnityEngine.SkinnedMeshRenderer: a Renderer whose shared material the game reads (state only).
namespace UnityEngine
{
    public class SkinnedMeshRenderer : Renderer
    {
    }
}

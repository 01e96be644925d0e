// Stand-in for UnityEngine.MeshRenderer: a Renderer for the MeshFilter's mesh (state only).
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
    }
}

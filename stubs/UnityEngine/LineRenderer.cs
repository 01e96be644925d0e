// Stand-in for UnityEngine.LineRenderer: draws nothing.
namespace UnityEngine
{
    public class LineRenderer : Renderer
    {
    }
}

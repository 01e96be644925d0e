// Stand-in for UnityEngine.TrailRenderer: a Renderer that the game turns on and off (state only).
namespace UnityEngine
{
    public class TrailRenderer : Renderer
    {
    }
}

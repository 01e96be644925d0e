// Stand-in for UnityEngine.RenderTexture: a texture a camera could render into (size kept; no pixels).
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
        }
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0
    }
}

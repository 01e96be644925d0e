// Stand-in for UnityEngine.Texture: an image's size only (no pixels are kept or drawn).
namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }
}

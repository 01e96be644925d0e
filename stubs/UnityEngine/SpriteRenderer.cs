// Stand-in for UnityEngine.SpriteRenderer: a Renderer holding a sprite and a colour (state only).
namespace UnityEngine
{
    public class SpriteRenderer : Renderer
    {
        private Color _color = Color.white;

        public Sprite sprite { get; set; }

        public Color color
        {
            get { return _color; }
            set { _color = value; }
        }
    }
}

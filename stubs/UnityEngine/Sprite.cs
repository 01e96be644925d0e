// Stand-in for UnityEngine.Sprite: a rectangle of a texture (Sprite.Create makes one; nothing is drawn).
namespace UnityEngine
{
    public class Sprite : Object
    {
        private Sprite() { }

        public Rect rect { get; private set; }
        public Rect textureRect { get { return rect; } }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            Sprite sprite = new Sprite();
            sprite.rect = rect;
            return sprite;
        }
    }
}

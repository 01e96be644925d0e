// Stand-in for UnityEngine.Touch: one finger on the screen this frame (screen pixels, origin bottom left), as Input reports it.
namespace UnityEngine
{
    public struct Touch
    {
        public int fingerId { get; internal set; }
        public Vector2 position { get; internal set; }
        public TouchPhase phase { get; internal set; }
        public int tapCount { get; internal set; }
    }
}

// Stand-in for UnityEngine.AnimationClip: a named clip with a length and a wrap mode (the host makes them; no curves).
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; set; }
        public WrapMode wrapMode { get; set; }
    }

    public enum WrapMode
    {
        Loop = 2,
        PingPong = 4,
        ClampForever = 8
    }
}

// Stand-in for UnityEngine.AudioClip: a named sound with a length in seconds (no samples; nothing is heard).
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; }
    }
}

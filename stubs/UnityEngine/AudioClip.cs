// Stand-in for UnityEngine.AudioClip: a named sound (no samples; nothing is heard).
namespace UnityEngine
{
    public class AudioClip : Object
    {
    }
}

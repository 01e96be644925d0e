// Stand-in for UnityEngine.PlayMode: how Animation.Play treats the other clips.
namespace UnityEngine
{
    public enum PlayMode
    {
        StopSameLayer = 0,
        StopAll = 4
    }
}

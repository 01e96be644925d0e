// Stand-in for UnityEngine.PlayMode: how Animation.Play treats the other clips.
namespace UnityEngine
{
    public enum PlayMode
    {
        StopAll = 4
    }
}

// Stand-in for UnityEngine.NetworkReachability: what Application.internetReachability reports.
namespace UnityEngine
{
    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaLocalAreaNetwork = 2
    }
}

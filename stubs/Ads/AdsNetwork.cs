// Part of the ad SDK stand-ins (AdColony, Supersonic, Upsight): tells whether the network (Application.internetReachability) is up.
using UnityEngine;

internal static class AdsNetwork
{
    public static bool Online
    {
        get { return Application.internetReachability != NetworkReachability.NotReachable; }
    }
}

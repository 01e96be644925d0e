// Part of the ad SDK stand-ins (AdColony, Supersonic, Upsight): runs the SDKs' callbacks on a later frame, from
// EngineLoop.BeforeUpdate, and tells whether the network (Application.internetReachability) is up.
using System;
using System.Collections.Generic;
using UnityEngine;

internal static class AdsLaterFrame
{
    private static List<Action> _pending = new List<Action>();

    public static bool Online
    {
        get { return Application.internetReachability != NetworkReachability.NotReachable; }
    }

    public static void Run(Action action)
    {
        _pending.Add(action);
        EngineLoop.BeforeUpdate -= RunPending;
        EngineLoop.BeforeUpdate += RunPending;
    }

    private static void RunPending()
    {
        List<Action> due = _pending;
        _pending = new List<Action>();
        EngineLoop.BeforeUpdate -= RunPending;
        foreach (Action action in due)
        {
            action();
        }
    }
}

// Stand-in for EA's Ultra ads mediation Java plug-in (com.ea.ultra.UltraPlugin), reached through AndroidJavaClass by
// UltraInterfaceAndroid: it keeps, per ad provider, the game object and the "play reward video" method that the game
// registers and the reward-video readiness that the game's mediators report from their SDKs (the Supersonic and AdColony
// stand-ins: with their AdsAvailable off, none is ready). Asked to start reward videos (while video playing is enabled),
// it sends the first ready provider's method to its object on a later frame; that provider's SDK then plays the video
// and sends the game its completion. With none ready it calls the empty-inventory callback. Interstitials and the offer
// wall have no caller in the game and are not kept.
using System.Collections.Generic;
using UnityEngine;

internal static class UltraPlugin
{
    private static readonly List<string> _providers = new List<string>();
    private static readonly Dictionary<string, string> _objects = new Dictionary<string, string>();
    private static readonly Dictionary<string, string> _methods = new Dictionary<string, string>();
    private static readonly HashSet<string> _ready = new HashSet<string>();
    private static bool _videoPlaying = true;
    private static string _emptyObject;
    private static string _emptyMethod;

    public static object CallStatic(string method, object[] args)
    {
        switch (method)
        {
            case "startUltra":
            case "CleanUp":
                _providers.Clear();
                _objects.Clear();
                _methods.Clear();
                _ready.Clear();
                return null;
            case "RegisterGameObject":
                if (!_providers.Contains((string)args[0])) _providers.Add((string)args[0]);
                _objects[(string)args[0]] = (string)args[1];
                return null;
            case "RegisterPlayRewardVideoMethod":
                _methods[(string)args[0]] = (string)args[1];
                return null;
            case "SetRewardVideoReadyness":
                if ((bool)args[1]) _ready.Add((string)args[0]); else _ready.Remove((string)args[0]);
                return null;
            case "CanPlayRewardVideoFromProvider":
                return args.Length == 0 ? ReadyProvider() != null : _ready.Contains((string)args[0]) && _methods.ContainsKey((string)args[0]);
            case "EnableVideoPlaying":
                _videoPlaying = (bool)args[0];
                return null;
            case "SetEmptyInventoryCallback":
                _emptyObject = (string)args[0];
                _emptyMethod = (string)args[1];
                return null;
            case "StartRewardVideos":
                if (!_videoPlaying) return null;
                string provider = ReadyProvider();
                EngineLoop.NextFrame(() =>
                {
                    GameObject target = GameObject.Find(provider != null ? _objects[provider] : _emptyObject ?? "");
                    if (target != null) target.SendMessage(provider != null ? _methods[provider] : _emptyMethod, "", SendMessageOptions.DontRequireReceiver);
                });
                return null;
        }
        return null;
    }

    // The first registered provider whose reward video is ready and whose play method is known.
    private static string ReadyProvider()
    {
        foreach (string provider in _providers)
            if (_ready.Contains(provider) && _methods.ContainsKey(provider)) return provider;
        return null;
    }
}

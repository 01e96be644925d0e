// Stand-in for EA Nimble's NimbleBridge_NotificationCenter: listeners registered by notification name; the stand-in
// SDK posts its notifications, some on a later frame (EngineLoop.NextFrame). A listener whose component has been
// destroyed is dropped.
using System.Collections.Generic;

public static class NimbleBridge_NotificationCenter
{
    private static readonly Dictionary<string, List<NimbleBridge_NotificationListener>> _listeners = new Dictionary<string, List<NimbleBridge_NotificationListener>>();

    public static void RegisterListener(string name, NimbleBridge_NotificationListener listener)
    {
        List<NimbleBridge_NotificationListener> listeners;
        if (!_listeners.TryGetValue(name, out listeners))
        {
            _listeners[name] = listeners = new List<NimbleBridge_NotificationListener>();
        }
        listeners.Add(listener);
    }

    internal static void Post(string name, Dictionary<string, object> userData)
    {
        List<NimbleBridge_NotificationListener> listeners;
        if (!_listeners.TryGetValue(name, out listeners))
        {
            return;
        }
        listeners.RemoveAll(l => l.callback.Target is UnityEngine.Object owner && owner == null);
        foreach (NimbleBridge_NotificationListener listener in listeners.ToArray())
        {
            listener.callback(name, userData, listener);
        }
    }
}

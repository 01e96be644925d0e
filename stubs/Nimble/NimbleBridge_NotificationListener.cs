// Stand-in for EA Nimble's NimbleBridge_NotificationListener: wraps the callback that NimbleBridge_NotificationCenter
// calls with a notification's name and user data.
using System.Collections.Generic;

public class NimbleBridge_NotificationListener
{
    public delegate void NotificationCallback(string name, Dictionary<string, object> userData, NimbleBridge_NotificationListener listener);

    internal readonly NotificationCallback callback;

    public NimbleBridge_NotificationListener(NotificationCallback callback)
    {
        this.callback = callback;
    }
}

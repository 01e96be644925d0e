// Stand-in for EA Nimble's NimbleBridge_CallbackHelper: hands out the ids under which the native side (stubs/Nimble/
// nimble_stub.c) may answer a managed callback, and forgets a callback once it has been answered. The stand-in native
// library answers no id, since no login happens.
using System;
using System.Collections.Generic;

public class NimbleBridge_CallbackHelper
{
    private static NimbleBridge_CallbackHelper _helper;

    private readonly Dictionary<IntPtr, NimbleBridge_Callback> _callbacks = new Dictionary<IntPtr, NimbleBridge_Callback>();
    private long _lastId;

    public static NimbleBridge_CallbackHelper Get()
    {
        if (_helper == null)
        {
            _helper = new NimbleBridge_CallbackHelper();
        }
        return _helper;
    }

    public IntPtr AddCallback(NimbleBridge_Callback callback)
    {
        IntPtr id = new IntPtr(++_lastId);
        _callbacks[id] = callback;
        return id;
    }

    public void NotifyCallbackComplete(IntPtr id)
    {
        _callbacks.Remove(id);
    }
}

// Stand-in for EA Nimble's NimbleBridge_CallbackHelper: hands out the ids under which the native side (stubs/Nimble/
// nimble_stub.c) may answer a managed callback. The stand-in native library answers no id, since no login happens.
using System;

public class NimbleBridge_CallbackHelper
{
    private static NimbleBridge_CallbackHelper _helper;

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
        return new IntPtr(++_lastId);
    }

    public void NotifyCallbackComplete(IntPtr id)
    {
    }
}

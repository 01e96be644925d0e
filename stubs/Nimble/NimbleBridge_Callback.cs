// Stand-in for EA Nimble's NimbleBridge_Callback: what NimbleBridge_CallbackHelper holds for a native callback id;
// the native side answers an id through Callback(id).
using System;

public interface NimbleBridge_Callback
{
    void Callback(IntPtr id);
}

// Stand-in for EA Nimble's NimbleBridge_Callback: what the bridge files hand NimbleBridge_CallbackHelper for a native
// callback id (the stand-in native side answers none).
public interface NimbleBridge_Callback
{
}

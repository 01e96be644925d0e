// Stand-in for EA Nimble's NimbleBridge_Authenticator: the managed handle of a native authenticator (stubs/Nimble/
// nimble_stub.c has none, as no one is logged in), with the callback types that the bridge files pass to native
// calls and their converters (the stand-in native side answers no callback id).
using System;
using System.Runtime.InteropServices;

public class NimbleBridge_Authenticator : SafeHandle
{
    public delegate void Callback(NimbleBridge_Authenticator authenticator, NimbleBridge_Error error);
    public delegate void ServerAuthCodeCallback(string serverAuthCode, NimbleBridge_Error error);

    [DllImport("NimbleCInterface")]
    public static extern void NimbleBridge_IdentityAuthenticator_deleteAuthenticatorArray(IntPtr authenticators);

    [DllImport("NimbleCInterface")]
    private static extern void NimbleBridge_IdentityAuthenticator_dispose(IntPtr authenticator);

    private NimbleBridge_Authenticator() : base(IntPtr.Zero, true)
    {
    }

    public NimbleBridge_Authenticator(IntPtr handle) : base(IntPtr.Zero, true)
    {
        SetHandle(handle);
    }

    public override bool IsInvalid
    {
        get { return IsClosed || handle == IntPtr.Zero; }
    }

    protected override bool ReleaseHandle()
    {
        NimbleBridge_IdentityAuthenticator_dispose(handle);
        return true;
    }

    public class CallbackConverter : NimbleBridge_Callback
    {
        public CallbackConverter(Callback callback)
        {
        }
    }

    public class ServerAuthCodeCallbackConverter : NimbleBridge_Callback
    {
        public ServerAuthCodeCallbackConverter(ServerAuthCodeCallback callback)
        {
        }
    }
}

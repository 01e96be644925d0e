// Stand-in for EA Nimble's NimbleBridge_Authenticator: the managed handle of a native authenticator (stubs/Nimble/
// nimble_stub.c has none, as no one is logged in), with the callback types that the bridge files pass to native
// calls and their converters, which answer a callback id by calling the game's delegate.
using System;
using System.Runtime.InteropServices;

public class NimbleBridge_Authenticator : SafeHandle
{
    public delegate void Callback(NimbleBridge_Authenticator authenticator, NimbleBridge_Error error);
    public delegate void ServerAuthCodeCallback(string serverAuthCode, NimbleBridge_Error error);

    // Identity error code UNAUTHENTICATED (NimbleBridge_IdentityError.Code): the stand-in native side has no result
    // for any callback id, since no one is logged in.
    private const int Unauthenticated = 1001;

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
        private readonly Callback _callback;

        public CallbackConverter(Callback callback)
        {
            _callback = callback;
        }

        public void Callback(IntPtr id)
        {
            try
            {
                _callback(null, new NimbleBridge_Error(Unauthenticated, "No one is logged in"));
            }
            finally
            {
                NimbleBridge_CallbackHelper.Get().NotifyCallbackComplete(id);
            }
        }
    }

    public class ServerAuthCodeCallbackConverter : NimbleBridge_Callback
    {
        private readonly ServerAuthCodeCallback _callback;

        public ServerAuthCodeCallbackConverter(ServerAuthCodeCallback callback)
        {
            _callback = callback;
        }

        public void Callback(IntPtr id)
        {
            try
            {
                _callback(null, new NimbleBridge_Error(Unauthenticated, "No one is logged in"));
            }
            finally
            {
                NimbleBridge_CallbackHelper.Get().NotifyCallbackComplete(id);
            }
        }
    }
}

using System;
using System.Runtime.InteropServices;

/// <summary>
///   This object is used to resolved pending account migration operation.
/// 
///   After the dialog is displayed to the user once, the object becomes
///   inactive, and you must interop to Authenticator class to start the
///   account migration operation again as it will prompt again.
/// 
///   For this object to become available, you subscribe to either the
///   NimbleEventType_AccountMigrationPendingResolution or
///   NimbleEventType_AccountMigrationResolved event.
/// </summary>
public class NimbleBridge_PendingMigrationResolver : SafeHandle
{
	[DllImport("NimbleCInterface")]
	static extern void NimbleBridge_PendingMigrationResolver_dispose(NimbleBridge_PendingMigrationResolver wrapper);

	[DllImport("NimbleCInterface")]
	static extern void NimbleBridge_PendingMigrationResolver_dispose(IntPtr wrapper);

	[DllImport("NimbleCInterface")]
	static extern string NimbleBridge_PendingMigrationResolver_getMigrationSourceAuthenticatorId(NimbleBridge_PendingMigrationResolver wrapper);

	[DllImport("NimbleCInterface")]
	static extern string NimbleBridge_PendingMigrationResolver_getMigrationTargetAuthenticatorId(NimbleBridge_PendingMigrationResolver wrapper);

	[DllImport("NimblePlugin")]
	static extern void NimbleUnity_PendingMigrationResolver_resume(NimbleBridge_PendingMigrationResolver wrapper, IntPtr callback);

	NimbleBridge_PendingMigrationResolver() : base(IntPtr.Zero, true) {}

	internal NimbleBridge_PendingMigrationResolver(IntPtr handle) : base(IntPtr.Zero, true)
	{
		SetHandle(handle);
	}

	public override bool IsInvalid
	{
		get { return IsClosed || handle == IntPtr.Zero; }
	}

	protected override bool ReleaseHandle()
	{
		NimbleBridge_PendingMigrationResolver_dispose(handle);
		return true;
	}

	/// <summary>
	///   Returns ID of the source authenticator.
	/// </summary>
	/// <returns>
	///   ID of the source authenticator involved in account migration operation.
	/// </returns>
	public string GetMigrationSourceAuthenticatorId()
	{
		return NimbleBridge_PendingMigrationResolver_getMigrationSourceAuthenticatorId(this);
	}

	/// <summary>
	///   Returns ID of the target authenticator.
	/// </summary>
	/// <returns>
	///   ID of the target authenticator involved in account migration operation.
	/// </returns>
	public string GetMigrationTargetAuthenticatorId()
	{
		return NimbleBridge_PendingMigrationResolver_getMigrationTargetAuthenticatorId(this);
	}

	/// <summary>
	///   Displays dialog to the user allowing them to review and proceed with account migration.
	/// </summary>
	/// <param name="callback">
	///   Required callback. Result field of the result structure will is of type
	///   AuthenticatorStatus. Possible values are:
	/// 
	///   (1) Success - Account export succeeded,
	///   (2) Failure - Account export failed,
	///   (3) Timeout - Operation timed out.
	/// </param>
	public void Resume(NimbleBridge_Authenticator.Callback callback)
	{
		var callbackConverter = new NimbleBridge_Authenticator.CallbackConverter(callback);
		IntPtr ptr = NimbleBridge_CallbackHelper.Get().AddCallback(callbackConverter);
		NimbleUnity_PendingMigrationResolver_resume(this, ptr);
	}
}

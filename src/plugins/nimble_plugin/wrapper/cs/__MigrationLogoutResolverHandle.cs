using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
///   This object is used to resolved authenticator-removing account duplication
///   operation.
/// 
///   For this object to become available, you subscribe to either the
///   NimbleEventType_AccountDuplication or NimbleEventType_AccountDuplicationResolved
///   event.
/// 
///   Resolver objects obtained from this events remain valid until the
///   NimbleEventType_AccountDuplicationCompleted event received. Once this happens,
///   all API calls agains the resolver will cease to function. You should not attempt
///   to rely on that event to decide whether a resolver is valid. Use the IsValid()
///   function instead, and re-query the object as needed. 
/// </summary>
public class NimbleBridge_MigrationLogoutResolver : SafeHandle
{
	[DllImport("NimbleCInterface")]
	static extern void NimbleBridge_MigrationLogoutResolver_dispose(NimbleBridge_MigrationLogoutResolver wrapper);

	[DllImport("NimbleCInterface")]
	static extern void NimbleBridge_MigrationLogoutResolver_dispose(IntPtr wrapper);

	/// <summary>
	/// Returns a raw pointer to a native string list, which MarshalUtility.ConvertPtrToArray turns
	/// into a string[].
	/// </summary>
	[DllImport("NimbleCInterface")]
	static extern System.IntPtr NimbleBridge_MigrationLogoutResolver_getStillLoggedInAuthenticatorIds(NimbleBridge_MigrationLogoutResolver wrapper);

	[DllImport("NimbleCInterface")]
	static extern String NimbleBridge_MigrationLogoutResolver_getLoggingOutAuthenticatorId(NimbleBridge_MigrationLogoutResolver wrapper);

	[DllImport("NimbleCInterface")]
	static extern void NimbleBridge_MigrationLogoutResolver_resolve(NimbleBridge_MigrationLogoutResolver wrapper, string mainAuthenticatorId);

	/// <summary>
	/// Private, yet the marshaller can still use it to create this type from a native return.
	/// </summary>
	NimbleBridge_MigrationLogoutResolver() : base(IntPtr.Zero, true) {}

	/// <summary>
	/// Takes ownership of the pointer. ReleaseHandle frees it, so the caller must not free it as
	/// well.
	/// </summary>
	internal NimbleBridge_MigrationLogoutResolver(IntPtr handle) : base(IntPtr.Zero, true)
	{
		SetHandle(handle);
	}

	public override bool IsInvalid
	{
		// A zero handle skips ReleaseHandle, so dispose only sees a real pointer.
		get { return IsClosed || handle == IntPtr.Zero; }
	}

	protected override bool ReleaseHandle()
	{
		NimbleBridge_MigrationLogoutResolver_dispose(handle);
		return true;
	}


	/// <summary>
	///   Returns list of authenticator IDs which remain logged in
	///   after the logout resolution concludes.
	/// </summary>
	/// <returns>
	///   List of authenticator IDs.
	/// </returns>
	public string[] GetStillLoggedInAuthenticatorIds()
	{
		// Each call asks the native side again, so the array reflects the resolver's current
		// state.
		return MarshalUtility.ConvertPtrToArray(
			NimbleBridge_MigrationLogoutResolver_getStillLoggedInAuthenticatorIds(this)
		);
	}


	/// <summary>
	///   Returns authenticator ID which are not going to be user's main authenticators
	///   after the resolution concludes. You may attempt to log the use back in with
	///   this authenticator key later as a result.
	/// </summary>
	public string GetLoggingOutAuthenticatorId()
	{
		return NimbleBridge_MigrationLogoutResolver_getLoggingOutAuthenticatorId(this);
	}


	/// <summary>
	///   Resolves account migration sequence by assigning main authenticator on the
	///   export endpoint. You may attempt callback using authenticator specified here
	///   once the procedure completes.
	/// </summary>
	/// <param name="mainAuthenticatorId">
	///   ID of authenticator selected by the user to be logging in on.
	/// </param>
	public void Resolve(string mainAuthenticatorId)
	{
		NimbleBridge_MigrationLogoutResolver_resolve(
			this,
			mainAuthenticatorId
		);
	}
}

/*
 * Wraps a native user-info object in a SafeHandle and reads its profile fields, with each getter
 * making one native call that returns a string. The native object is released once, through
 * ReleaseHandle, when the handle is disposed or finalized.
 */
using System;
using System.Runtime.InteropServices;

public class NimbleBridge_UserInfo : SafeHandle
{
	[DllImport("NimbleCInterface")]
	static extern void NimbleBridge_IdentityUserInfo_dispose(NimbleBridge_UserInfo wrapper);

	[DllImport("NimbleCInterface")]
	static extern void NimbleBridge_IdentityUserInfo_dispose(IntPtr wrapper);

	[DllImport("NimbleCInterface")]
	static extern bool NimbleBridge_IdentityUserInfo_isNull(NimbleBridge_UserInfo wrapper);

	[DllImport("NimbleCInterface")]
	static extern string NimbleBridge_IdentityUserInfo_getPid(NimbleBridge_UserInfo wrapper);

	[DllImport("NimbleCInterface")]
	static extern string NimbleBridge_IdentityUserInfo_getUsername(NimbleBridge_UserInfo wrapper);

	[DllImport("NimbleCInterface")]
	static extern string NimbleBridge_IdentityUserInfo_getDisplayName(NimbleBridge_UserInfo wrapper);

	[DllImport("NimbleCInterface")]
	static extern string NimbleBridge_IdentityUserInfo_getEmail(NimbleBridge_UserInfo wrapper);

	[DllImport("NimbleCInterface")]
	static extern string NimbleBridge_IdentityUserInfo_getDateOfBirth(NimbleBridge_UserInfo wrapper);

	[DllImport("NimbleCInterface")]
	static extern string NimbleBridge_IdentityUserInfo_getAvatarUrl(NimbleBridge_UserInfo wrapper);

	/// <summary>
	/// This constructor is parameterless so the marshaller can create the wrapper for a native
	/// return value; it starts with a zero pointer and owns whatever pointer is set.
	/// </summary>
	internal NimbleBridge_UserInfo() : base(IntPtr.Zero, true) { }

	public override bool IsInvalid
	{
		// A zero pointer counts as invalid, so an unset handle never reaches ReleaseHandle.
		get { return IsClosed || handle == IntPtr.Zero; }
	}

	protected override bool ReleaseHandle()
	{
		// This uses the IntPtr overload because the handle is already closed while release runs.
		NimbleBridge_IdentityUserInfo_dispose(handle);
		return true;
	}

	/// <summary>
	/// This asks the native side, whereas IsInvalid only checks the managed pointer.
	/// </summary>
	public bool IsNull()
	{
		return NimbleBridge_IdentityUserInfo_isNull(this);
	}

	public string GetPid()
	{
		return NimbleBridge_IdentityUserInfo_getPid(this);
	}

	public string GetUsername()
	{
		return NimbleBridge_IdentityUserInfo_getUsername(this);
	}

	public string GetDisplayName()
	{
		return NimbleBridge_IdentityUserInfo_getDisplayName(this);
	}

	public string GetEmail()
	{
		return NimbleBridge_IdentityUserInfo_getEmail(this);
	}

	public string GetDateOfBirth()
	{
		return NimbleBridge_IdentityUserInfo_getDateOfBirth(this);
	}

	public string GetAvatarUrl()
	{
		return NimbleBridge_IdentityUserInfo_getAvatarUrl(this);
	}
};

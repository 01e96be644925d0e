/*
 * Wraps a native PID-info object in a SafeHandle so that its lifetime follows the managed object.
 * Its read-only getters each make one native call with this handle. The native object is freed
 * once, by ReleaseHandle, when the handle is disposed or finalized. Every field except the expiry
 * time comes back as a string, passed through unchanged.
 */
using System;
using System.Runtime.InteropServices;

public class NimbleBridge_PidInfo : SafeHandle
{
	[DllImport("NimbleCInterface")]
	static extern void NimbleBridge_IdentityPidInfo_dispose(NimbleBridge_PidInfo wrapper);

	/// <summary>
	/// ReleaseHandle uses this raw-pointer overload because, while release runs, the handle is
	/// already marked closed and can no longer be marshalled as a SafeHandle.
	/// </summary>
	[DllImport("NimbleCInterface")]
	static extern void NimbleBridge_IdentityPidInfo_dispose(IntPtr wrapper);

	[DllImport("NimbleCInterface")]
	static extern bool NimbleBridge_IdentityPidInfo_isNull(NimbleBridge_PidInfo wrapper);

	[DllImport("NimbleCInterface")]
	static extern string NimbleBridge_IdentityPidInfo_getPid(NimbleBridge_PidInfo wrapper);

	[DllImport("NimbleCInterface")]
	static extern string NimbleBridge_IdentityPidInfo_getStrength(NimbleBridge_PidInfo wrapper);

	[DllImport("NimbleCInterface")]
	static extern string NimbleBridge_IdentityPidInfo_getDateOfBirth(NimbleBridge_PidInfo wrapper);

	[DllImport("NimbleCInterface")]
	static extern string NimbleBridge_IdentityPidInfo_getCountry(NimbleBridge_PidInfo wrapper);

	[DllImport("NimbleCInterface")]
	static extern string NimbleBridge_IdentityPidInfo_getLanguage(NimbleBridge_PidInfo wrapper);

	[DllImport("NimbleCInterface")]
	static extern string NimbleBridge_IdentityPidInfo_getLocale(NimbleBridge_PidInfo wrapper);

	[DllImport("NimbleCInterface")]
	static extern string NimbleBridge_IdentityPidInfo_getStatus(NimbleBridge_PidInfo wrapper);

	[DllImport("NimbleCInterface")]
	static extern string NimbleBridge_IdentityPidInfo_getReasonCode(NimbleBridge_PidInfo wrapper);

	[DllImport("NimbleCInterface")]
	static extern string NimbleBridge_IdentityPidInfo_getTermsOfServiceVersion(NimbleBridge_PidInfo wrapper);

	[DllImport("NimbleCInterface")]
	static extern string NimbleBridge_IdentityPidInfo_getDateCreated(NimbleBridge_PidInfo wrapper);

	[DllImport("NimbleCInterface")]
	static extern string NimbleBridge_IdentityPidInfo_getDateModified(NimbleBridge_PidInfo wrapper);

	[DllImport("NimbleCInterface")]
	static extern string NimbleBridge_IdentityPidInfo_getLastAuthenticationDate(NimbleBridge_PidInfo wrapper);

	[DllImport("NimbleCInterface")]
	static extern string NimbleBridge_IdentityPidInfo_getRegistrationSource(NimbleBridge_PidInfo wrapper);

	[DllImport("NimbleCInterface")]
	static extern string NimbleBridge_IdentityPidInfo_getAuthenticationSource(NimbleBridge_PidInfo wrapper);

	[DllImport("NimbleCInterface")]
	static extern string NimbleBridge_IdentityPidInfo_getAnonymousPid(NimbleBridge_PidInfo wrapper);

	[DllImport("NimbleCInterface")]
	static extern double NimbleBridge_IdentityPidInfo_getExpiryTime(NimbleBridge_PidInfo wrapper);


	/// <summary>
	/// The interop marshaller needs a parameterless constructor to build a SafeHandle returned from
	/// a native call. It starts at IntPtr.Zero with ownsHandle true, so once a pointer is set,
	/// freeing it is this class's job.
	/// </summary>
	internal NimbleBridge_PidInfo() : base(IntPtr.Zero, true) { }

	public override bool IsInvalid
	{
		// A zero pointer counts as invalid, so a handle that was never filled in is not passed to
		// the native dispose function.
		get { return IsClosed || handle == IntPtr.Zero; }
	}

	protected override bool ReleaseHandle()
	{
		NimbleBridge_IdentityPidInfo_dispose(handle);
		// Returning true tells the runtime the release succeeded; nothing here checks the native
		// call's outcome.
		return true;
	}


	/// <summary>
	/// This differs from IsInvalid: it asks the native side whether the wrapped object is null,
	/// while IsInvalid only checks the managed pointer.
	/// </summary>
	public bool IsNull()
	{
		return NimbleBridge_IdentityPidInfo_isNull(this);
	}

	/// <summary>
	/// Passing this lets the marshaller hold a reference on the handle for the duration of the
	/// call, so it cannot be released while the native getter runs. The other getters below work
	/// the same way.
	/// </summary>
	public string GetPid()
	{
		return NimbleBridge_IdentityPidInfo_getPid(this);
	}

	public string GetStrength()
	{
		return NimbleBridge_IdentityPidInfo_getStrength(this);
	}

	public string GetDateOfBirth()
	{
		return NimbleBridge_IdentityPidInfo_getDateOfBirth(this);
	}

	public string GetCountry()
	{
		return NimbleBridge_IdentityPidInfo_getCountry(this);
	}

	public string GetLanguage()
	{
		return NimbleBridge_IdentityPidInfo_getLanguage(this);
	}

	public string GetLocale()
	{
		return NimbleBridge_IdentityPidInfo_getLocale(this);
	}

	/// <summary>
	/// Status and reason code come back as raw strings, unlike the Persona wrapper, which casts
	/// native integers to enums.
	/// </summary>
	public string GetStatus()
	{
		return NimbleBridge_IdentityPidInfo_getStatus(this);
	}

	public string GetReasonCode()
	{
		return NimbleBridge_IdentityPidInfo_getReasonCode(this);
	}

	public string GetTermsOfServiceVersion()
	{
		return NimbleBridge_IdentityPidInfo_getTermsOfServiceVersion(this);
	}

	public string GetDateCreated()
	{
		return NimbleBridge_IdentityPidInfo_getDateCreated(this);
	}

	public string GetDateModified()
	{
		return NimbleBridge_IdentityPidInfo_getDateModified(this);
	}

	public string GetLastAuthenticationDate()
	{
		return NimbleBridge_IdentityPidInfo_getLastAuthenticationDate(this);
	}

	public string GetRegistrationSource()
	{
		return NimbleBridge_IdentityPidInfo_getRegistrationSource(this);
	}

	public string GetAuthenticationSource()
	{
		return NimbleBridge_IdentityPidInfo_getAuthenticationSource(this);
	}

	public string GetAnonymousPid()
	{
		return NimbleBridge_IdentityPidInfo_getAnonymousPid(this);
	}

	public double GetExpiryTime()
	{
		return NimbleBridge_IdentityPidInfo_getExpiryTime(this);
	}
};

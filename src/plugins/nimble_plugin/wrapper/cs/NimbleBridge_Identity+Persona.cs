using System;
using System.Runtime.InteropServices;

/// <summary>
/// Wraps a native persona handle. It is released once through ReleaseHandle when disposed, or when
/// finalized if never disposed. Every getter calls native code, so values are read at call time and
/// never cached here.
/// </summary>
public class NimbleBridge_Persona : SafeHandle
{
	/// <summary>
	/// Takes a raw pointer rather than this handle type, so an array pointer can be released
	/// without being wrapped in a NimbleBridge_Persona.
	/// </summary>
	[DllImport("NimbleCInterface")]
	internal static extern void NimbleBridge_IdentityPersona_deletePersonaArray(System.IntPtr wrapper);

	[DllImport("NimbleCInterface")]
	static extern void NimbleBridge_IdentityPersona_dispose(NimbleBridge_Persona wrapper);

	[DllImport("NimbleCInterface")]
	static extern void NimbleBridge_IdentityPersona_dispose(System.IntPtr wrapper);

	[DllImport("NimbleCInterface")]
	static extern bool NimbleBridge_IdentityPersona_isNull(NimbleBridge_Persona wrapper);

	[DllImport("NimbleCInterface")]
	static extern long NimbleBridge_IdentityPersona_getPersonaId(NimbleBridge_Persona wrapper);

	[DllImport("NimbleCInterface")]
	static extern String NimbleBridge_IdentityPersona_getPid(NimbleBridge_Persona wrapper);

	[DllImport("NimbleCInterface")]
	static extern String NimbleBridge_IdentityPersona_getDisplayName(NimbleBridge_Persona wrapper);

	[DllImport("NimbleCInterface")]
	static extern String NimbleBridge_IdentityPersona_getName(NimbleBridge_Persona wrapper);

	[DllImport("NimbleCInterface")]
	static extern String NimbleBridge_IdentityPersona_getNamespaceName(NimbleBridge_Persona wrapper);

	[DllImport("NimbleCInterface")]
	static extern bool NimbleBridge_IdentityPersona_isVisible(NimbleBridge_Persona wrapper);

	[DllImport("NimbleCInterface")]
	static extern String NimbleBridge_IdentityPersona_getDateCreated(NimbleBridge_Persona wrapper);

	[DllImport("NimbleCInterface")]
	static extern String NimbleBridge_IdentityPersona_getLastAuthenticated(NimbleBridge_Persona wrapper);

	/// <summary>
	///   Returns account lifecycle status.
	/// </summary>
	/// <returns>
	///   NimbleBridge_Persona.Status
	/// </returns>
	[DllImport("NimbleCInterface")]
	static extern int NimbleBridge_IdentityPersona_getStatus(NimbleBridge_Persona wrapper);

	/// <summary>
	///   Returns account lifecycle status reason code.
	/// </summary>
	/// <returns>
	///   NimbleBridge_Persona.StatusReasonCodes
	/// </returns>
	[DllImport("NimbleCInterface")]
	static extern int NimbleBridge_IdentityPersona_getStatusReasonCode(NimbleBridge_Persona wrapper);

	/// <summary>
	///   Returns who in the network is able to view the account's persona.
	/// </summary>
	/// <returns>
	///   NimbleBridge_Persona.PrivacyLevel
	/// </returns>
	[DllImport("NimbleCInterface")]
	static extern int NimbleBridge_IdentityPersona_getShowPersona(NimbleBridge_Persona wrapper);

	[DllImport("NimbleCInterface")]
	static extern double NimbleBridge_IdentityPersona_getExpiryTime(NimbleBridge_Persona wrapper);

	/// <summary>
	/// Getters cast the native int straight to this enum, so each number must match the native
	/// side. Renumbering silently changes meaning.
	/// </summary>
	public enum Status
	{
		PERSONA_STATUS_NONE = 0,              //NONE.
		PERSONA_STATUS_PENDING = 1,           //Pending for session.
		PERSONA_STATUS_ACTIVE = 2,            //Active for session.
		PERSONA_STATUS_DEACTIVATED = 3,       //Deactivated by system until they confirm their email.
		PERSONA_STATUS_DISABLED = 4,          //Disabled by the customer.
		PERSONA_STATUS_DELETED = 5,           //Deleted state.
		PERSONA_STATUS_BANNED = 6,            //Banned.
	};

	public enum StatusReasonCodes
	{
		PERSONA_STATUS_REASON_CODES_NONE = 0,                             //NONE (for cases where the status implies the cause).
		PERSONA_STATUS_REASON_CODES_ONE = 1,                              //One was created.
		PERSONA_STATUS_REASON_CODES_REACTIVATED_CUSTOMER = 2,             //Customer reactivated their own account.
		PERSONA_STATUS_REASON_CODES_INVALID_EMAIL = 3,                    //Invalid email account.
		PERSONA_STATUS_REASON_CODES_PRIVACY_POLICY = 4,                   //Privacy policy violation.
		PERSONA_STATUS_REASON_CODES_PARENTS_REQUEST = 5,                  //Parent requested disabled for their child.
		PERSONA_STATUS_REASON_CODES_SUSPENDED_MISCONDUCT_GENERAL = 6,     //Suspended for general misconduct.
		PERSONA_STATUS_REASON_CODES_SUSPENDED_MISCONDUCT_HARASSMENT = 7,  //Suspended for harassment.
		PERSONA_STATUS_REASON_CODES_SUSPENDED_MISCONDUCT_MACROING = 8,    //Suspended for macroing.
		PERSONA_STATUS_REASON_CODES_SUSPENDED_MISCONDUCT_EXPLOITATION = 9,//Suspended for exploitation.
		PERSONA_STATUS_REASON_CODES_SUSPENDED_FRAUD = 10,                 //Suspended for fraud.
		PERSONA_STATUS_REASON_CODES_CUSTOMER_OPT_OUT = 11,                //Customer requested deletion to enterprise.
		PERSONA_STATUS_REASON_CODES_CUSTOMER_UNDER_AGE = 12,              //Customer registered without valid birthday.
		PERSONA_STATUS_REASON_CODES_EMAIL_CONFIRMATION_REQUIRED = 13,     //Customer needs to confirm email.
		PERSONA_STATUS_REASON_CODES_MISTYPED_ID = 14,                     //Customer typed badly their email.
		PERSONA_STATUS_REASON_CODES_ABUSED_ID = 15,                       //ID has been abused and needs to be reset.
		PERSONA_STATUS_REASON_CODES_DEACTIVATED_EMAIL_LINK = 16,          //Deactivated via the email link.
		PERSONA_STATUS_REASON_CODES_DEACTIVATED_CS = 17,                  //Deactivated by Customer Service.
		PERSONA_STATUS_REASON_CODES_CLAIMED_BY_TRUE_OWNER = 18,           //True owner claimed the resource.
		PERSONA_STATUS_REASON_CODES_BANNED = 19,                          //Banned.
		PERSONA_STATUS_REASON_CODES_DEACTIVATED_AFFILIATE = 20,           //Deactivated due to affiliate granted access denied.
	};

	/// <summary>
	/// Cast from the native int like Status, so the numbers must stay as they are.
	/// </summary>
	public enum PrivacyLevel
	{
		/// <summary>
		/// No Persona.
		/// </summary>
		PERSONA_PRIVACY_LEVEL_NONE = 0,
		/// <summary>
		/// No one can see it.
		/// </summary>
		PERSONA_PRIVACY_LEVEL_NO_ONE = 1,
		/// <summary>
		/// Everyone can see it.
		/// </summary>
		PERSONA_PRIVACY_LEVEL_EVERYONE = 2,
		/// <summary>
		/// Friends can see it.
		/// </summary>
		PERSONA_PRIVACY_LEVEL_FRIENDS = 3,
		/// <summary>
		/// Friends of friends can see it.
		/// </summary>
		PERSONA_PRIVACY_LEVEL_FRIENDS_OF_FRIENDS = 4,
	};

	/// <summary>
	/// The interop marshaller needs a parameterless constructor to create this type when a native
	/// call returns it, and it sets the handle itself.
	/// </summary>
	internal NimbleBridge_Persona() : base(IntPtr.Zero, true) { }

	/// <summary>
	/// Takes ownership of the pointer. ReleaseHandle frees it on dispose or finalization, so the
	/// caller must not free it too.
	/// </summary>
	internal NimbleBridge_Persona(IntPtr handle) : base(IntPtr.Zero, true)
	{
		SetHandle(handle);
	}

	public override bool IsInvalid
	{
		// A zero handle means there is no native object. ReleaseHandle is then never called, so
		// zero never reaches dispose.
		get { return IsClosed || handle == IntPtr.Zero; }
	}

	protected override bool ReleaseHandle()
	{
		NimbleBridge_IdentityPersona_dispose(handle);
		return true;
	}

	/// <summary>
	/// IsInvalid only checks the pointer held here. IsNull asks the native side, so a non-zero
	/// handle can still report null.
	/// </summary>
	public bool IsNull()
	{
		// Passing this keeps the handle alive for the duration of the call, and throws
		// ObjectDisposedException once the handle has been closed.
		return NimbleBridge_IdentityPersona_isNull(this);
	}

	public long GetPersonaId()
	{
		return NimbleBridge_IdentityPersona_getPersonaId(this);
	}

	public string GetPid()
	{
		return NimbleBridge_IdentityPersona_getPid(this);
	}

	/// <summary>
	///   LEGACY. DO NOT USE.
	/// </summary>
	/// <returns>Display name.</returns>
	public string GetDisplayName()
	{
		return NimbleBridge_IdentityPersona_getDisplayName(this);
	}

	public string GetName()
	{
		return NimbleBridge_IdentityPersona_getName(this);
	}

	public string GetNamespaceName()
	{
		return NimbleBridge_IdentityPersona_getNamespaceName(this);
	}

	public bool IsVisible()
	{
		return NimbleBridge_IdentityPersona_isVisible(this);
	}

	/// <summary>
	///   Retrieve the data when the persona was created on the server. Format ISO8601 UTC Zero. Can be NULL.
	/// </summary>
	public string GetDateCreated()
	{
		return NimbleBridge_IdentityPersona_getDateCreated(this);
	}

	/// <summary>
	/// Retrieve the data when the persona was last authenticated. Format ISO8601 UTC Zero. Can be NULL.
	/// </summary>
	public string GetLastAuthenticated()
	{
		return NimbleBridge_IdentityPersona_getLastAuthenticated(this);
	}

	public NimbleBridge_Persona.Status GetStatus()
	{
		// The cast does no range check. A native value of 9 comes back as (Status)9 rather than
		// failing.
		return (Status)NimbleBridge_IdentityPersona_getStatus(this);
	}

	public NimbleBridge_Persona.StatusReasonCodes GetStatusReasonCode()
	{
		// Same as GetStatus: values outside StatusReasonCodes pass through unchanged.
		return (StatusReasonCodes)NimbleBridge_IdentityPersona_getStatusReasonCode(this);
	}


	public NimbleBridge_Persona.PrivacyLevel GetShowPersona()
	{
		// Values outside PrivacyLevel, such as 7, pass through unchanged.
		return (PrivacyLevel)NimbleBridge_IdentityPersona_getShowPersona(this);
	}

	/// <summary>
	///   Epoch time when the credentials for the persona will expire. Persona authentication per session is advised.
	/// </summary>
	public double GetExpiryTime()
	{
		return NimbleBridge_IdentityPersona_getExpiryTime(this);
	}
};

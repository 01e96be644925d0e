/*
 * Dialog that collects an optional age with a slider, stores it through Platform's registry calls
 * and answers cached static queries about it. GetUserAge and IsUserAgeVerified each read the
 * stored string once and keep their answer in a static nullable field. Accepting the dialog writes
 * the new age and clears both caches, so the next query re-reads it. A separate key records that
 * an age gate was shown, and the link buttons open the legal pages with their URLs formatted for
 * the current locale.
 */
using System;
using UnityEngine;

/**
 * This dialog contains
 * 1. An age slider
 * 2. Accept button
 * 3. Privacy Policy button
 * 4. Term of service button
 **/
public class AgeGateTOSDialog : MonoBehaviour
{
	private const string AgeGateRegistryKey = "AgeGateFlag";
	private const string AgeGateTypeRegistryKey = "AgeGateType";

	/// <summary>
	/// Null means not yet read; shared by all instances and reset when the dialog is accepted.
	/// </summary>
	private static bool? ageVerified = null;
	private static int? age = null;

	public bool hasAgeSlider = false;

	public UISlider slider;

	public UILabel value;

	public UIButton acceptBtn;


	public Action AcceptanceCallBack;

	public const string TermsOfServiceURL = "http://legal.example/legalapp/WEBTERMS/US/{0}/PC/";

	public const string PrivacyPolicyURL = "http://legal.example/legalapp/WEBPRIVACY/US/{0}/PC/";

	public const string EndUserLicenseAgreementURL = "http://legal.example/legalapp/mobileeula/US/{0}/GM/";



	static AgeGateTOSDialog()
	{
	}    //Explicit static constructor to tell C# compiler not to mark type as beforefieldinit


	/// <summary>
	/// Returns -1 when nothing is stored or the text isn't an integer; only a parsed age is cached,
	/// so failures re-read the registry on every call.
	/// </summary>
	public static int GetUserAge()
	{
		if (age.HasValue)
		{
			return age.Value;
		}

		string ageString = Platform.ReadDataFromRegistry(AgeGateRegistryKey, string.Empty);

		if (string.IsNullOrEmpty(ageString))
		{
			return -1;
		}

		int ageInt;
		bool success = int.TryParse(ageString, out ageInt);

		if (success)
		{
			age = ageInt;
			return ageInt;
		}

		return -1;
	}


	/// <summary>
	/// True only while no gate type has been recorded.
	/// </summary>
	public static bool ShouldShow(int type)
	{
		string ageGateType = Platform.ReadDataFromRegistry(AgeGateTypeRegistryKey, string.Empty);
		return string.IsNullOrEmpty(ageGateType);
	}


	public static void RecordAgeGate(int type)
	{
		Platform.WriteDataToRegistry(AgeGateTypeRegistryKey, type.ToString());
	}


	/// <summary>
	/// The first answer is cached whatever minAge was passed, so later calls with another minimum
	/// get that same answer until acceptance clears it. A missing or non-numeric value counts as
	/// not verified.
	/// </summary>
	public static bool IsUserAgeVerified(int minAge)
	{
		if (ageVerified.HasValue)
		{
			return ageVerified.Value;
		}

		string ageString = Platform.ReadDataFromRegistry(AgeGateRegistryKey, string.Empty);

		if (string.IsNullOrEmpty(ageString))
		{
			ageVerified = false;
			return false;
		}

		int ageInt;
		bool success = int.TryParse(ageString, out ageInt);

		if (success)
		{
			if (ageInt < minAge)
			{
				ageVerified = false;
				return false;
			}
				
			ageVerified = true;
			return true;
		}

		ageVerified = false;
		return false;
	}


	// Use this for initialization
	public void Start()
	{
		if (hasAgeSlider)
		{
			slider.value = 0;
			value.text = "0";

			acceptBtn.isEnabled = false;
		}
		else
		{
			acceptBtn.isEnabled = true;
		}
	}

	public void OnSliderValueChanged()
	{
		float newValue = slider.value;

		// The slider runs from 0 to 1, so this maps it to whole years from 0 to 100; e.g. 0.374
		// becomes 37.
		newValue = Mathf.Floor(newValue * 100);

		value.text = newValue.ToString();

		// An age of 0 keeps Accept disabled.
		if (newValue <= 0)
		{
			acceptBtn.isEnabled = false;
		}
		else
		{
			acceptBtn.isEnabled = true;
		}
	}

	public void OnAcceptButtonClicked()
	{
		// The label text, not the slider value, is what gets stored, so the label must already
		// hold the floored age.
		if (hasAgeSlider)
		{
			// save age to preferences
			Platform.WriteDataToRegistry(AgeGateRegistryKey, value.text);
		}

		// Clearing the caches makes later age queries read the value just written.
		ageVerified = null;
		age = null;

		if (AcceptanceCallBack != null)
		{
			AcceptanceCallBack();
		}
		
		Destroy(gameObject);
	}

	public void OnPPButtonClicked()
	{
		// The URL constants hold a {0} placeholder and pass through FormatTOSLinkForLocale before
		// opening.
		Application.OpenURL(SharedManagers.localizationManager.FormatTOSLinkForLocale(PrivacyPolicyURL));
	}

	public void OnToSButtonClicked()
	{
		Application.OpenURL(SharedManagers.localizationManager.FormatTOSLinkForLocale(TermsOfServiceURL));
	}

	public void OnEULAButtonClicked()
	{
		Application.OpenURL(SharedManagers.localizationManager.FormatTOSLinkForLocale(EndUserLicenseAgreementURL));
	}
}

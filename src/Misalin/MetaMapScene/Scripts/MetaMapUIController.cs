/*
 * Runs the map scene's HUD and dialogs. Start creates two HUD copies, one with coins and one
 * without, shows the coinless one, and takes the overscroll indicator sprites from it. Once the
 * map manager raises its start event, a coroutine loops without end every half second. Each pass
 * raises OnUpdateUI and swaps the HUDs when the coin preference changes. The remaining public
 * methods each spawn a dialog prefab through DialogManager and set it up. For crew gate and
 * confirmation flows they choose between prefabs based on the bundle contents and whether
 * unlimited lives are active.
 */
using UnityEngine;
using System;
using System.Collections;	

public class MetaMapUIController : MonoBehaviour
{
	/// <summary>
	/// Seconds between passes of the UpdateUI loop.
	/// </summary>
	private const float UpdateDelay = 0.5f;

	public tk2dTextMesh notificationTextMesh;
	public GameObject lifeBankDialogPrefab;
	public GameObject inputBlocker;
	public GameObject crewGateDialogPrefab;
	public GameObject crewGateTimerDialogPrefab;
	public GameObject crewGateConfirmationDialogPrefab;
	public GameObject crewGateMasterHeartDialogPrefab;
	public GameObject pauseDialogPrefab;
	public GameObject masterHeartExpireDialogPrefab;

	public GameObject masterHeartConfirmationDialogPrefab;
	public GameObject endOfGameDialogPrefab;
	public GameObject returningPlayerDialog;

	public GameObject hudPrefabWithCoins;
	public GameObject hudPrefabWithoutCoins;

	/// <summary>
	/// Both HUD instances live for the whole scene, and only the one matching _currencyPreference
	/// is active.
	/// </summary>
	private GameObject _hudWithCurrency;
	private GameObject _hudWithoutCurrency;

	/// <summary>
	/// These point into the active HUD; SelectOverscrollIndicatorSprites must run again after each
	/// swap, or alpha changes would go to the hidden HUD.
	/// </summary>
	private UISprite _overscrollIndicatorTop;
	private UISprite _overscrollIndicatorBottom;

	private bool _currencyPreference = false;

	public Vector3 hudPosition;

	public GameObject eventIconPrefab;

	public GameObject facebookLoginDialogPrefab;

	/// <summary>
	/// Raised on every UpdateUI pass once the map has started.
	/// </summary>
	public event Action OnUpdateUI;

	public delegate void OnUIBlockUpdatedEvent( bool blockActive );
	public event OnUIBlockUpdatedEvent OnUIBlockUpdated;

	/// <summary>
	/// When true, the timer dialogs are chosen even if the caller reports the timer as hidden.
	/// </summary>
	private bool _forceCrewGateTimerVisible = false;

	/// <summary>
	/// Subscribing first means the update loop starts only when the map manager raises its start
	/// event.
	/// </summary>
	void Start()
	{
		MetaMapManager.instance.OnMetaMapStart += OnMetaMapStart;

		GameObject hud = (GameObject)Instantiate( hudPrefabWithoutCoins );
		hud.transform.position = hudPosition;
		_hudWithoutCurrency = hud;

		hud = (GameObject)Instantiate( hudPrefabWithCoins );
		hud.transform.position = hudPosition;
		_hudWithCurrency = hud;

		_hudWithCurrency.SetActive( false );
		_hudWithoutCurrency.SetActive( true );
		// The indicators are taken from the HUD that was just activated and start fully
		// transparent.
		SelectOverscrollIndicatorSprites();
		SetOverscrollIndicatorAlpha( 0.0f, 0.0f );
		_currencyPreference = false;
	}

	private void SelectOverscrollIndicatorSprites()
	{
		GameObject hud = _currencyPreference ? _hudWithCurrency : _hudWithoutCurrency;
		MetaMapHUD hudManager = hud.GetComponent<MetaMapHUD>();
		_overscrollIndicatorTop = hudManager.overscrollIndicatorTop;
		_overscrollIndicatorBottom = hudManager.overscrollIndicatorBottom;
	}

	private void OnMetaMapStart()
	{
		StartCoroutine( UpdateUI() );
	}

	/// <summary>
	/// Compares the coin preference against the cached flag every pass. On a change it swaps which
	/// HUD is visible, rebinds the indicator sprites to the newly shown HUD and resets both to
	/// transparent.
	/// </summary>
	IEnumerator UpdateUI()
	{
		for(;;)
		{
			if( OnUpdateUI != null )
			{
				OnUpdateUI();
			}

			if( SharedManagers.transactionDecider.PreferCoins() != _currencyPreference )
			{
				_currencyPreference = !_currencyPreference;
				_hudWithCurrency.SetActive( _currencyPreference ? true : false );
				_hudWithoutCurrency.SetActive( _currencyPreference ? false : true );
				SelectOverscrollIndicatorSprites();
				SetOverscrollIndicatorAlpha( 0.0f, 0.0f );
			}

			yield return new WaitForSeconds( UpdateDelay );
		}
	}

	public void SetNotification( string text )
	{
		notificationTextMesh.text = text;
		notificationTextMesh.Commit();
	}
	
	/// <summary>
	/// After spawning, the caller's location is stored in a static field on the dialog type.
	/// </summary>
	public void ShowLifeBankDialog( string telemetryLocation )
	{
		GameObject lifebank = DialogManager.SpawnDialog( lifeBankDialogPrefab, true );
		GUILifeBankDialog.telemetryLocation = telemetryLocation; // Log source if opened
	}

	/// <summary>
	/// Toggles the blocker object and passes the same flag to any subscribers.
	/// </summary>
	public void BlockInput( bool block )
	{
		inputBlocker.SetActive( block );

		if( OnUIBlockUpdated != null )
		{
			OnUIBlockUpdated( block );
		}
	}
	
	/// <summary>
	/// Three prefabs: the master heart dialog when the timer is used and visible (or forced) and
	/// the bundle grants unlimited lives, the timer dialog when the timer is used and visible
	/// without that item, and the plain dialog otherwise. With alternate SKUs the bundle is
	/// replaced by a fixed-name bundle before Show receives it.
	/// </summary>
	public void ShowCrewGateDialog( String titleString, String flavorTextUpperString, String flavorTextLowerString, bool isFree, bool useCrewGateTimer, bool isCrewGateTimerVisible, MTXBundle crewGateBundle, CrewGateDefinition crewGateData)
	{
		GameObject gateDialog;
		bool isMasterHeartActive = false;
		if( useCrewGateTimer && ( isCrewGateTimerVisible || _forceCrewGateTimerVisible ) )
		{			
			if( DoesBundleIncludeUnlimitedLives( crewGateBundle ) )
			{
				if( MTXBundleManager.useAlternateSKUs )
				{
					crewGateBundle = SharedManagers.mtxBundleManager.GetMTXBundle( "UnlimitedLivesWithCrewGateAlternate" );
				}

				gateDialog = DialogManager.SpawnDialog( crewGateMasterHeartDialogPrefab, true );
				isMasterHeartActive = true;
			}
			else
			{
				gateDialog = DialogManager.SpawnDialog( crewGateTimerDialogPrefab, true );
			}
		}
		else
		{
			gateDialog = DialogManager.SpawnDialog( crewGateDialogPrefab, true );
		}

		GUICrewGateDialog guiCrewGateDialog = gateDialog.GetComponent<GUICrewGateDialog>();
		guiCrewGateDialog.Show( titleString, flavorTextUpperString, isFree, useCrewGateTimer, crewGateBundle, isMasterHeartActive, crewGateData );
	}

	/// <summary>
	/// The primary offer is checked first, then each bonus offer; a null bonus list counts as none,
	/// so a bundle whose only unlimited-lives item is a bonus still returns true.
	/// </summary>
	private bool DoesBundleIncludeUnlimitedLives( MTXBundle bundle )
	{
		if( bundle.primaryOffer.itemID == StoreItemID.UnlimitedLives)
		{
			return true;
		}

		if( bundle.bonusOffers != null )
		{
			for (int i = 0, count = bundle.bonusOffers.Length; i < count; i++)
			{
				if( bundle.bonusOffers[i].itemID == StoreItemID.UnlimitedLives )
				{
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// With unlimited lives active, the master heart dialog is shown with the level name and the
	/// callback is added to its close event; otherwise the standard crew gate confirmation is
	/// shown.
	/// </summary>
	public void ShowCrewGateConfirmationDialog( bool friendsHelped, bool timerCompleted, Action onCloseCallback, string masterNameID )
	{
		if( PersistedDataManager.instance.GetUnlimitedLivesActive() )
		{
			GameObject confirmationDialog = DialogManager.SpawnDialog( masterHeartConfirmationDialogPrefab, true );
			MasterHeartInfoDialog masterHeartConfirmationDialog = confirmationDialog.GetComponent<MasterHeartInfoDialog>();
			masterHeartConfirmationDialog.AdjustLevelString( masterNameID );
			masterHeartConfirmationDialog.onCloseCallback += onCloseCallback;
		}
		else
		{
			ShowFinalCrewGateConfirmationDialog( friendsHelped, timerCompleted, onCloseCallback );
		}
	}

	private void ShowFinalCrewGateConfirmationDialog( bool friendsHelped, bool timerCompleted, Action onCloseCallback )
	{
		GameObject confirmationDialog = DialogManager.SpawnDialog( crewGateConfirmationDialogPrefab, true );
		CrewGateConfirmationDialog crewGateConfirmationDialog = confirmationDialog.GetComponent<CrewGateConfirmationDialog>();
		crewGateConfirmationDialog.Show( friendsHelped, timerCompleted, onCloseCallback );
	}

	public void ShowMasterHeartWarningDialog()
	{
		GameObject confirmationDialog = DialogManager.SpawnDialog( masterHeartExpireDialogPrefab, true );
	}

	/// <summary>
	/// Reuses the confirmation prefab, with absolute level wording and the warning body text.
	/// </summary>
	public void ShowMasterHeartInfoDialog()
	{
		GameObject confirmationDialog = DialogManager.SpawnDialog( masterHeartConfirmationDialogPrefab, true );
		MasterHeartInfoDialog masterHeartConfirmationDialog = confirmationDialog.GetComponent<MasterHeartInfoDialog>();
		masterHeartConfirmationDialog.useRelativeLevel = false;
		masterHeartConfirmationDialog.SetBodyTextID( "MasterHeartWarningBody" );
	}

	public void ShowPauseMenuDialog()
	{
		GameObject pauseMenu = DialogManager.SpawnDialog( pauseDialogPrefab, true );
		GUIMetaMapPauseMenuDialog metaMapPauseMenuDialog = pauseMenu.GetComponent<GUIMetaMapPauseMenuDialog>();
		metaMapPauseMenuDialog.Activate();

		MetricsManager.SendEADPCustomEvents( "2646", "SETTINGS", String.Empty, String.Empty,String.Empty, String.Empty, String.Empty,false);
	}

	public void ShowEndOfGameDialog()
	{
		GameObject dialog = DialogManager.SpawnDialog( endOfGameDialogPrefab, true );
		GenericAlertDialog alertDialog = dialog.GetComponent<GenericAlertDialog>();
		alertDialog.SetText( "EndOfGameDialogTitleID", "EndOfGameDialogDescriptionID", "EndOfGameDialogButtonID" );
	}

	public void ShowReturningPlayerDialog( Action onCloseCallback )
	{
		GameObject dialog = DialogManager.SpawnDialog( returningPlayerDialog, true );
		ReturningPlayerDialog rpDialog = dialog.GetComponent<ReturningPlayerDialog>();
		rpDialog.SetOnCloseCallback( onCloseCallback );
	}

	/// <summary>
	/// Assign to the Facebook login/logout button
	/// </summary>
	public void FacebookLogin()
	{
		FacebookManager facebookMgr = SharedManagers.facebookManager;
		// When logged out, the login dialog opens only if a prefab is assigned; when logged in,
		// the user is logged out; the metrics event is sent in both cases.
		if( !facebookMgr.IsFBLoggedIn()  )
		{
			if( facebookLoginDialogPrefab != null )
			{
				DialogManager.SpawnDialog( facebookLoginDialogPrefab, true );
			}
		}
		else
		{
			facebookMgr.FBLogout();
		}

		MetricsManager.SendEADPCustomEvents( "2646", "FB_BUTTON_TAP", string.Empty, string.Empty,string.Empty, string.Empty, string.Empty, false);
	}

	/// <summary>
	/// Only alpha changes; each sprite keeps its RGB. The change applies to the sprites of
	/// whichever HUD was last selected.
	/// </summary>
	public void SetOverscrollIndicatorAlpha( float topAlpha, float bottomAlpha )
	{
		Color color = _overscrollIndicatorTop.color;
		color.a = topAlpha;
		_overscrollIndicatorTop.color = color;

		color = _overscrollIndicatorBottom.color;
		color.a = bottomAlpha;
		_overscrollIndicatorBottom.color = color;
	}
}

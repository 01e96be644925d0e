/*
 * Acts as a single static access point for a set of game-wide managers and forwards application
 * lifecycle events to the platform and audio layers. In Awake it stores itself in a static field
 * and caches one reference per manager, most found among its own GameObject's children and three
 * fetched from those managers' own GetInstance calls. The static properties then read those cached
 * fields through the stored instance. Destroying the object calls Platform.CleanUp, and resume
 * callbacks call Platform.Resume or wake the Wwise engine.
 */
using UnityEngine;

public class SharedManagers : MonoBehaviour
{
	/// <summary>
	/// Set in Awake and read by every static property, so any property read before Awake runs
	/// throws a NullReferenceException. If a second instance awakes, it replaces the first here.
	/// </summary>
	private static SharedManagers _instance;

	public TextAsset[] csvFiles;
	public bool defaultIncentivisedLoginEnabled;

	private LevelManager _levelManager;
	private ServerTunablesManager _serverTunablesManager;
	private ABTestManager _abTestManager;
	private AppInfoManager _appInfoManager;
	private TransactionManager _transactionManager;
	private LocalizationManager _localizationManager;
	private FacebookManager _facebookManager;
	private BundleManager _bundleManager;
	private iMFSManager _iMFSManager;
	private Copernicus _copernicus;
	private MTXBundleManager _mtxBundleManager;
	private AudioSourceMonitor _audioSourceMonitor;
	private BoostManager _boostManager;
	private AdsMediatorManager _adsMediatorManager;
	private AdsMissionControl _adsMissionControl;
	private IACCatalogManager _catalogManager;
	private TransactionDecider _transactionDecider;
	private UIHelper _uiHelper;
	private EventManager _eventManager;

	/// <summary>
	/// Static, so subscribers stay attached across instances until they unsubscribe themselves.
	/// </summary>
	public static event System.Action OnBoardManagerStart;
	
	public static void BoardManagerStart()
	{
		// With no subscribers the delegate is null, and invoking it would throw.
		if (OnBoardManagerStart != null)
		{
			OnBoardManagerStart();
		}
	}

	public static LevelManager		levelManager			{  get {  return _instance._levelManager;			}  }
	public static ServerTunablesManager serverTunablesManager	{  get {  return _instance._serverTunablesManager;}  }
	public static ABTestManager		abTestManager			{  get {  return _instance._abTestManager;			}  }
	public static AppInfoManager	appInfoManager			{  get {  return _instance._appInfoManager;			}  }
	public static TransactionManager transactionManager		{  get {  return _instance._transactionManager;		}  }
	public static LocalizationManager localizationManager	{  get {  return _instance._localizationManager;	}  }
	public static FacebookManager	facebookManager			{  get {  return _instance._facebookManager;		}  }
	public static BundleManager		bundleManager			{  get {  return _instance._bundleManager;			}  }
	public static iMFSManager		iMFSManager				{  get {  return _instance._iMFSManager;			}  }
	public static Copernicus		copernicus				{  get {  return _instance._copernicus;				}  }
	public static MTXBundleManager	mtxBundleManager		{  get {  return _instance._mtxBundleManager;		}  }
	public static AudioSourceMonitor audioSourceMonitor		{  get {  return _instance._audioSourceMonitor;		}  }
	public static BoostManager		boostManager			{  get {  return _instance._boostManager;			}  }
	public static AdsMediatorManager adsMediatorManager		{  get {  return _instance._adsMediatorManager;		}  }
	public static AdsMissionControl	adsMissionControl		{  get {  return _instance._adsMissionControl;		}  }
	public static IACCatalogManager catalogManager			{  get {  return _instance._catalogManager;			}  }
	public static TransactionDecider transactionDecider		{  get {  return _instance._transactionDecider;		}  }
	public static UIHelper			uiHelper				{  get {  return _instance._uiHelper;				}  }
	public static EventManager		eventManager				{  get {  return _instance._eventManager;				}  }

	/// <summary>
	/// Returns null until some instance has run Awake.
	/// </summary>
	public static SharedManagers GetSelf()
	{
		return _instance;
	}
	
	void Start()
	{
	}
	
	void OnDestroy()
	{
		Platform.CleanUp();
	}
	
	void OnApplicationPause(bool pauseStatus)
	{
		// Unity passes false when the application resumes from a pause, so Platform.Resume runs
		// only on resume.
		if (false == pauseStatus)
		{
			Platform.Resume();
		}
	}
	
	void OnApplicationFocus(bool pauseStatus)
	{
		if (false == pauseStatus)
		{
			Platform.Resume();
		}
	}

	void OnApplicationActive( string resignActiveStr )
	{
		// Goes through the static property, so this needs Awake to have run first. The check runs
		// before the string is parsed.
		bool isAndroidMusicPlaying = audioSourceMonitor.IsOtherAudioPlaying();

		// bool.Parse accepts only "true" or "false", ignoring case and surrounding whitespace; any
		// other text throws FormatException. The engine wakes only when the string is "false" and
		// no other audio is playing.
		if (      !bool.Parse( resignActiveStr )
			&& !isAndroidMusicPlaying )
		{	// Unsuspend Wwise
			AkSoundEngine.WakeupFromSuspend();
		}
	}

	void Awake()
	{
		_instance = this;

		// GetComponentInChildren searches this GameObject and then its descendants, skipping
		// inactive ones. It returns null when no match exists, and that null is cached as is.
		_levelManager			= GetComponentInChildren<LevelManager>();
		_serverTunablesManager	= GetComponentInChildren<ServerTunablesManager>();
		_abTestManager			= GetComponentInChildren<ABTestManager>();
		_appInfoManager			= GetComponentInChildren<AppInfoManager>();
		_transactionManager		= GetComponentInChildren<TransactionManager>();
		// These three are not looked up in the hierarchy, so they do not need to be children of
		// this object.
		_localizationManager	= LocalizationManager.GetInstance();
		_facebookManager		= FacebookManager.GetInstance();
		_bundleManager			= BundleManager.GetInstance();
		_iMFSManager			= GetComponentInChildren<iMFSManager>();
		_copernicus				= GetComponentInChildren<Copernicus>();
		_mtxBundleManager		= GetComponentInChildren<MTXBundleManager>();
		_audioSourceMonitor		= GetComponentInChildren<AudioSourceMonitor>();
		_boostManager			= GetComponentInChildren<BoostManager>();
		_adsMediatorManager		= GetComponentInChildren<AdsMediatorManager>();
		_adsMissionControl		= GetComponentInChildren<AdsMissionControl>();
		_catalogManager			= GetComponentInChildren<IACCatalogManager>();
		_transactionDecider		= GetComponentInChildren<TransactionDecider>();
		_uiHelper				= GetComponentInChildren<UIHelper>();
		_eventManager			= GetComponentInChildren<EventManager>();
	}
}

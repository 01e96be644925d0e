using System.Collections;
using UnityEngine;

/// <summary>
/// Shows progress for one level's bundle download; bundle events for any other key are ignored.
/// </summary>
public class GUIMetaMapLoadingDialog : MonoBehaviour
{
	public GameObject retryButton;
	public UILabel retryButtonText;
	public UILabel loadingText;
	
	const string LoadingText = "LOADING";
	const string DownloadingText = "DOWNLOADING";
	const string FailureText = "FAILED TO DOWNLOAD";
	const string DownloadRequiredText = "DOWNLOAD REQUIRED TO CONTINUE";
	const string RetryText = "RETRY";
	const string OKText = "OK";
	const float DownloadingTextDelay = 0.6f;
	
	string _levelSceneName;
	string _bundleKey;
	bool _isLoading;
	
	void Start()
	{
		// Subscribe to events
		BundleManager bundleManager = SharedManagers.bundleManager;
		bundleManager.OnLevelsDownloaded += OnLevelsDownloaded;
		bundleManager.OnBundleDownloadFailure += OnBundleDownloadFailure;
	}
	
	void OnDestroy()
	{
		// Unsubscribe from events
		BundleManager bundleManager = SharedManagers.bundleManager;
		bundleManager.OnLevelsDownloaded -= OnLevelsDownloaded;
		bundleManager.OnBundleDownloadFailure -= OnBundleDownloadFailure;
	}
	
	private void OnBundleDownloadFailure(string key)
	{
		if (key == _bundleKey)
		{
			SetLoadingText(FailureText);
			
			retryButton.SetActive(true);
			retryButtonText.text = RetryText;
		}
	}
	
	private void OnLevelsDownloaded(string key)
	{
		if (key == _bundleKey)
		{
			SetLoadingText(LoadingText);
			_isLoading = true; // We want the close button to not work once the loading process has started.
		}
	}
	
	public void DownloadLevel(string levelSceneName)
	{
		_levelSceneName = levelSceneName;
		
		BundleManager bundleManager =  SharedManagers.bundleManager;
		
		// Get the Bundle Key and save it for use in determining if a download is still in progress
		_bundleKey = bundleManager.GetBundleKeyForLevel(levelSceneName);
		
		// A download for this bundle is already running, so the level is only registered to load
		// when it finishes.
		if (bundleManager.IsDownloadingLevels(_bundleKey))
		{
			// If the level is late for the party (aka the download is already in progress)
			// let's make sure the loading screen is prepared to display the level once it is done downloading.
			SetLoadingText(DownloadingText);
			retryButton.SetActive(false);
			SharedManagers.levelManager.SetPendingBundleLevelLoad(levelSceneName);
		}
		else if (bundleManager.CanAutoDownload())
		{
			StartDownload();
		}
		else
		{
			// Auto-download is not allowed, so the dialog waits with the button labelled OK.
			loadingText.text = DownloadRequiredText;
			
			retryButton.SetActive(true);
			
			retryButtonText.text = OKText;
		}
	}
	
	public void CloseButtonOnClick()
	{
		if (!_isLoading)
		{
			BundleManager bundleManager = SharedManagers.bundleManager;
			
			// Only a download that could not auto-start is suspended on close; auto downloads keep
			// running.
			if (bundleManager.IsDownloadingLevels(_bundleKey) && !bundleManager.CanAutoDownload())
			{
				bundleManager.SuspendDownload();
			}
			
			Destroy(this.gameObject);
		}
	}
	
	public void StartDownload()
	{
		_isLoading = false;
		
		SetLoadingText(DownloadingText);
		
		retryButton.SetActive(false);
		
		SharedManagers.levelManager.LoadLevel(_levelSceneName, false);
	}
	
	/// <summary>
	/// Any text other than the downloading text stops all coroutines, ending the dots animation.
	/// </summary>
	private void SetLoadingText(string text)
	{
		loadingText.text = text;
		
		if (text == DownloadingText)
		{
			StartCoroutine(DownloadingTextCoroutine());
		}
		else
		{
			StopAllCoroutines();
		}
	}
	
	/// <summary>
	/// Cycles the text through zero to three trailing dots, 0.6 s per step, until stopped.
	/// </summary>
	private IEnumerator DownloadingTextCoroutine()
	{
		while (true)
		{
			for (int i = 0; i < 4; i++)
			{
				loadingText.text = DownloadingText + new string('.', i);
				
				yield return new WaitForSeconds(DownloadingTextDelay);
			}
		}
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Queues metric payloads, saves them to a file under persistentDataPath and posts them as one JSON
/// batch. Per-type sampling thresholds come from GATS, and both state machines advance in Update.
/// </summary>
public class Copernicus : MonoBehaviour
{
	// Override in unity editor with submission URL
	public string metricsServiceUrl;

	// Override in unity editor with product string
	public string product;

	// Override in unity editor with product version
    public string productVersion;

	// Override in unity editor with platform string
	public string platform;

	// Must override in Unity editor with JSON implementation
	public IJson Jsonizer;

	// Override in unity editor with throttle file
    public string GameThrottleFile;

	// Override with retry delay
    public float retryDelay = 5.0f;

    // retry after this many seconds
    private float mRetryCountdown;
    /// <summary>
    /// Order matters: ensureQueueLimit removes from the front, so the oldest entries are dropped
    /// first.
    /// </summary>
    private List<Hashtable> mMetricsQueue = new List<Hashtable>();
    /// <summary>
    /// Enforced before every send, save and load; e.g. 9 queued entries are cut to the newest 6.
    /// </summary>
    private const int mMaxQueueSize = 6;

	EQueueState mQueueState = EQueueState.Uninitialized;
    private static readonly String METRICS_QUEUE_FILE = "/metrics_data_v1.bin";

	private static readonly String SAMPLING_KEY_FILE = "/metrics_sampling_key_v1.bin";
	private static readonly String METRICS_VERSION = "1.0";
	/// <summary>
	/// NaN means not yet loaded or generated; getPersistentSamplingKey replaces it with a value in
	/// [0, 1].
	/// </summary>
	private float mSamplingKey = float.NaN;

	/// <summary>
	/// Key for the device ID hash; changing it changes every hashed DeviceID.
	/// </summary>
	private readonly byte[] SALT = Encoding.UTF8.GetBytes("SALT_PLACEHOLDER");

	/// <summary>
	/// Nil is never assigned as a real state; it only seeds the transition loop in Update.
	/// </summary>
	enum EQueueState
	{
		Nil,
		Uninitialized,
		Dirty,
		Saved
	}

	/// <summary>
	/// Holds Nil, the default, until Start sets Uninitialized.
	/// </summary>
	ESubmitState mState;
	enum ESubmitState
	{
		Nil,
		Uninitialized,
		Empty,
		Pending,
		Sending
	}

	GATS mInternalGATS;

	/// Send a metric
	public void SendMetric(string inMetricsType, Hashtable inPayload)
	{
		// filter any metrics above our threshold
		float samplingKey = getPersistentSamplingKey();
		float metricThrottle = mGATS.GetSamplingValueFor(inMetricsType);
		// Keep the metric if this device's key is below the type's threshold; e.g. key 0.3 passes
		// 0.5 and fails 0.2. Before GATS has loaded, everything is kept and filterQueueBySample
		// judges it later.
		if (samplingKey < metricThrottle || !mIsGatsInitialized )
		{
			inPayload["MetricsType"] = inMetricsType;
			inPayload["MetricsVersion"] = METRICS_VERSION;
			inPayload ["ClientVersion"] = productVersion;
			// May be overwritten with a newer threshold when the queue is filtered again.
			inPayload ["SamplingProb"] = metricThrottle;
			inPayload ["UnixTime"] = timestamp();

			// The caller's table itself is queued, so later changes by the caller alter the queued
			// metric.
			mMetricsQueue.Add(inPayload);
			// Dirty becomes Saved on the next Update, which writes the file.
			setQueueState (EQueueState.Dirty);
		}
	}

	void Start()
	{
		validateInputParameters ();
		// GATS's countdown starts at 0, so this first call starts the throttle download.
		mGATS.Update (this);
		setSubmitState(ESubmitState.Uninitialized);
	}

	void Update()
	{
		mGATS.Update (this);
		// Runs one filter pass when GATS finishes loading, so metrics queued under the default
		// threshold of 1 are judged by real values.
		if (mIsGatsInitialized != mGATS.isInitialized ()) {
			mIsGatsInitialized = mGATS.isInitialized ();
			filterQueueBySample ();
		}

		// Queue management
		EQueueState oldQueue = EQueueState.Nil;
		// Repeats until a pass makes no transition, so chained states settle within one frame.
		do
		{
			oldQueue = mQueueState;
			switch (mQueueState)
			{
				// setQueueState loads the stored queue when leaving Uninitialized, and entering
				// Saved writes the merged queue back.
				case EQueueState.Uninitialized	:
					// At this point we have loaded saved metrics, and have tried to throttle
					// the existing queue
					setQueueState (EQueueState.Saved);
					break;

				case EQueueState.Dirty:
					setQueueState(EQueueState.Saved);
					break;

				case EQueueState.Saved	:
					break;
			}
		}
		while (mQueueState != oldQueue);

		// Data submission to server
		mRetryCountdown = Mathf.Max (mRetryCountdown - Time.deltaTime, 0);
		// The retry countdown is clamped at 0 above so the exact comparison in Pending can match.
		ESubmitState oldState = ESubmitState.Nil;

		do
		{
			oldState = mState;
			switch(mState)
			{
			// Entering Empty marks the queue Dirty, so it is saved on the next frame.
			case ESubmitState.Uninitialized:
				setSubmitState(ESubmitState.Empty);
				break;

			case ESubmitState.Empty:
				// At this stage our queue has been initialized and throttled
				// Let's see if we've got data to send
				if (mMetricsQueue.Count > 0)
				{
					setSubmitState(ESubmitState.Pending);
				}
				break;

			case ESubmitState.Pending:
				// We've got data to send, but check to see if we should wait due to a back-off scenario
				if (mRetryCountdown == 0f && mGATS.isInitialized ())
				{
					// ready to send
					Debug.Log ("Sending payload to Copernicus");
					// setSubmitState ignores repeats, so one submitQueue coroutine starts per
					// entry into Sending.
					setSubmitState(ESubmitState.Sending);
				}
				break;

			// Also reached with an empty queue when submitQueue exits early; the queue is then
			// empty and the state falls back to Empty.
			case ESubmitState.Sending:
				// All we have to do here is wait for the metrics queue to empty
				if (mMetricsQueue.Count == 0)
				{
					setSubmitState(ESubmitState.Empty);
				}
				break;
			}
		}
		while (mState != oldState);

	}

	/// <summary>
	/// Created lazily, so GameThrottleFile and Jsonizer are read on first use.
	/// </summary>
	protected GATS mGATS
	{
		get {
			if (mInternalGATS == null)
			{
				mInternalGATS = new GATS (GameThrottleFile, Jsonizer);
			}
			return mInternalGATS;			
		}
	}

	/// <summary>
	/// Last seen GATS initialization flag; a change triggers one filter pass.
	/// </summary>
	bool mIsGatsInitialized;


	/// <summary>
	/// On application quit
	/// </summary>
	void OnApplicationQuit()
	{
		// if we've got unsubmitted metrics
        if (mQueueState == EQueueState.Dirty)
        {
			// Queue changes are normally saved on the next Update; this covers a quit before that.
			saveMetricsQueue ();
        }
	}

	/// <summary>
	/// Whole seconds since the Unix epoch in UTC; the fraction is truncated.
	/// </summary>
	protected ulong timestamp()
	{
		TimeSpan t = (DateTime.UtcNow - new DateTime(1970,1,1,0,0,0,0));
        return (ulong) t.TotalSeconds;
	}

	protected IEnumerator submitQueue()
    {
		ensureQueueLimit ();

		// Exit early if we have nothing to send
		if (mMetricsQueue.Count == 0)
		{
			yield break;
		}

        // Snapshot of what is sent; metrics added during the request are not in it and stay
        // queued.
        List<Hashtable> sentMetrics = new List<Hashtable>(mMetricsQueue);
        string json = generatePayloadJson();
        Debug.Log("Sending metrics to Copernicus [" + metricsServiceUrl + "]: " + json);
        
        Hashtable headers = new Hashtable();
        headers.Add("Content-Type", "application/json");
        byte[] data = Encoding.UTF8.GetBytes(json.ToCharArray());
        WWW www = new WWW(metricsServiceUrl, data, headers);

        yield return www;

        if (www.error == null)
        {
            Debug.Log("Copernicus call succeeded. Return value was: " + www.text);

            // success!
            mMetricsQueue.RemoveAll(m => sentMetrics.Contains(m));
			// Only the snapshot entries, matched by reference, were removed, so newer ones wait
			// for the next send. Entering Empty marks the queue Dirty, so setting Saved writes the
			// file.
			setSubmitState(ESubmitState.Empty);


			// since our queue has been modified, ensure we save it to disk
			setQueueState (EQueueState.Saved);

        }
        else
        {
            Debug.LogWarning("Unable to sent metrics to Copernicus at this time: " + www.error);
			
            // Set the re-try timer
            mRetryCountdown = retryDelay;

            // The queue is kept intact; Pending waits for the countdown to reach 0 before sending
            // again.
            setSubmitState(ESubmitState.Pending);

			Debug.Log ("Attempting to resend to Copernicus in " + mRetryCountdown + " seconds");
        }

    }

	/// <summary>
	/// HMAC-MD5 gives 16 bytes, so the Base64 result is 24 characters. Payloads carry only this
	/// hash, not the raw identifier.
	/// </summary>
	protected string getHashedDeviceId()
	{
		// Hash the device id
		HMACMD5 hmac = new HMACMD5(SALT);
		byte[] hashData = Encoding.UTF8.GetBytes(SystemInfo.deviceUniqueIdentifier);
		byte[] hash = hmac.ComputeHash(hashData);
		string hashedDeviceString = Convert.ToBase64String (hash);
		return hashedDeviceString;
	}

    protected string generatePayloadJson()
    {

        if (Jsonizer == null)
        {
            Debug.LogError("You must initialize Copernicus with a MiniJson-compatible json library before sending metrics");
            return null;
        }    

		// Computed once per batch and stamped on every entry.
		String deviceID = getHashedDeviceId();

        // Hash structure in which our Json string is built out of
        Hashtable jsonHash = new Hashtable();
        Hashtable metaHash = new Hashtable();
        metaHash["posttime"] = timestamp();
        jsonHash["meta"] = metaHash;

        ArrayList arrayOfMetrics = new ArrayList();

        foreach (Hashtable metrics in mMetricsQueue)
        {
            // Copy the element
			Hashtable newmetrics = new Hashtable(metrics);

			// These are set on a copy, so product, platform and DeviceID are never written into
			// queued or saved entries.
			newmetrics["ProductName"] = product;
			newmetrics["PlatformName"] = platform;
			newmetrics["DeviceID"] = deviceID;

            arrayOfMetrics.Add(newmetrics);
        }

        jsonHash["payloads"] = arrayOfMetrics;

        return Jsonizer.jsonEncode(jsonHash);
    }

	/// <summary>
	/// Ensure that we're under our maximum allowed queue size
	/// </summary>
	private void ensureQueueLimit()
	{
		int amountRemoved = mMetricsQueue.Count - mMaxQueueSize;
		if (amountRemoved > 0)
		{
			Debug.LogWarning("Removing " + amountRemoved + " messages from the metrics queue.");
			mMetricsQueue.RemoveRange(0, amountRemoved);
		}
	}

	private static string getOfflineStorageFilePath()
	{
		string path = Application.persistentDataPath;
		path += METRICS_QUEUE_FILE;		
		return path;
	}

	
	/// <summary>
	/// Overwrites the file with the queue as a JSON array; an IOException is logged and the queue
	/// stays in memory.
	/// </summary>
	private void saveMetricsQueue()
	{
		// safety net, just in case
		ensureQueueLimit ();

		Debug.Log ("Saving metrics to file: " + mMetricsQueue.Count);

		if (Jsonizer == null)
		{
			Debug.LogWarning ("Error saving offline metrics store: no json library set");
			return;
		}

		try
		{
			string json = Jsonizer.jsonEncode (new ArrayList (mMetricsQueue));
			File.WriteAllText (getOfflineStorageFilePath (), json);
		}
		catch (IOException ioe) 
		{
			Debug.LogWarning ("Error saving offline metrics store: " + ioe.Message);
		}
	}

	/// <summary>
	/// Puts stored entries before those already queued, then trims, so stored entries are dropped
	/// first. A missing file raises an IOException and leaves the queue unchanged.
	/// </summary>
	private void loadMetricsQueue()
	{
		if (Jsonizer == null)
		{
			Debug.LogWarning ("Error loading offline metrics store: no json library set");
			return;
		}

		try
		{
			string json = File.ReadAllText (getOfflineStorageFilePath ());
			IList stored = Jsonizer.jsonDecode (json) as IList;
			List<Hashtable> queue = new List<Hashtable> ();
			if (stored != null)
			{
				foreach (object entry in stored)
				{
					// Entries that did not decode to an object are skipped.
					IDictionary metrics = entry as IDictionary;
					if (metrics != null)
					{
						queue.Add (new Hashtable (metrics));
					}
				}
			}

			Debug.Log ("Loaded metrics from file: " + queue.Count);
			queue.AddRange (mMetricsQueue);
			mMetricsQueue = queue;

			ensureQueueLimit();
		}
		catch (IOException ioe) 
		{
			Debug.LogWarning ("Error loading offline metrics store: " + ioe.Message);
		}
	}

	/// <summary>
	/// Will switch the current submittal state using controlled switching
	/// </summary>
	/// <param name="inState">In state.</param>
	private void setSubmitState(ESubmitState inState)
	{
		// Entry actions, marking the queue Dirty or starting the coroutine, run once per
		// transition.
		if (inState == mState)
		{
			return;
		}
		mState = inState;

		switch (mState)
		{
			case ESubmitState.Empty:
				// Our queue could be dirty now, so mark it as such
				setQueueState(EQueueState.Dirty);
			break;
			case ESubmitState.Sending:
				StartCoroutine(submitQueue());
			break;
		}
	}

	/// <summary>
	/// Will change the current queue state using controlled switching
	/// </summary>
	/// <param name="inQueueState">In state.</param>
	private void setQueueState(EQueueState inQueueState)
	{
		if (inQueueState == mQueueState)
		{
			return;
		}

		// Get the current and next state
		EQueueState cur = mQueueState;
		switch (cur)
		{
			case EQueueState.Uninitialized	:
				// If we're coming out of an uninitialized state, attempt to read
				// from our data store to do any initialization work
				loadMetricsQueue();
				break;

		}

		// Switch to the new state
		mQueueState = inQueueState;

		cur = mQueueState;
		switch (cur)
		{
			case EQueueState.Saved	:
				saveMetricsQueue();
				break;

		}
	}

	/// <summary>
	/// Cached in memory and saved to a file, so a device stays in or out of a sample across runs. A
	/// missing or unparsable file yields a new key.
	/// </summary>
	protected float getPersistentSamplingKey(){
		if (float.IsNaN(mSamplingKey)) {
			string path = Application.persistentDataPath;
			path += SAMPLING_KEY_FILE;
			if (File.Exists (path)) {

				// Attempt to load the key from file
				try {
					// read the file
					string val = File.ReadAllText(path);
					// attempt to parse the file

					if(!float.TryParse(val, out mSamplingKey))
					{
						// If things went poorly, we'll reset the key next
						Debug.LogWarning("Unable to parse Copernicus sampling key");
						mSamplingKey = float.NaN;
					}
					else
					{
						Debug.Log("Loaded existing sampling key for Copernicus: " + mSamplingKey);
					}
				}
				catch(IOException ioe)
				{
					Debug.LogWarning("Unable to read sampling key for Copernicus: " + ioe.Message);
				}
			}

			if(float.IsNaN(mSamplingKey))
			{
				// Generate the key from a reliable system source of entropy
				RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
				byte[] rdata = new byte[4];
				rng.GetBytes(rdata);

				uint val = System.BitConverter.ToUInt32(rdata, 0);
				// Maps the random 32-bit value onto [0, 1]; e.g. 2147483648 gives about 0.5.
				mSamplingKey = (float)((double)val/(double)uint.MaxValue);

				Debug.Log ("Generating new sampling key for Copernicus: " + mSamplingKey);
				File.WriteAllText(path, mSamplingKey.ToString());
			}

		}
		return mSamplingKey;
	}

	protected void filterQueueBySample(){
		// This function will iterate through our queue and remove anything not hitting our sampling threshold
		float samplingKey = getPersistentSamplingKey ();
		// Walks backwards so RemoveAt does not shift entries not yet visited.
		for (int i = mMetricsQueue.Count-1; i>=0; i--)
		{
			Hashtable payload = mMetricsQueue[i];
			float threshold = mGATS.GetSamplingValueFor(payload["MetricsType"] as string);
			// Same rule as SendMetric: keep only when the key is below the threshold.
			if (samplingKey >= threshold) {
				mMetricsQueue.RemoveAt(i);
			} else {
				payload ["SamplingProb"] = threshold;
			}
		}
	}

	
	/// <summary>
	/// Only logs; missing settings do not stop the component.
	/// </summary>
	protected void validateInputParameters()
	{
		if (String.IsNullOrEmpty(metricsServiceUrl))
		{
			Debug.LogError ("Metrics Service Url not set on Copernicus object");
		}
		if (String.IsNullOrEmpty(product))
		{
			Debug.LogError ("Product not set on Copernicus object");
		}
		if (String.IsNullOrEmpty(productVersion))
		{
			Debug.LogError ("Product Version not set on Copernicus object");
		}
		if (String.IsNullOrEmpty(platform))
		{
			Debug.LogError ("Platform not set on Copernicus object");
		}
		if (Jsonizer == null)
		{
			Debug.LogError ("Jsonizer not set on Copernicus object");
		}
		if (String.IsNullOrEmpty (GameThrottleFile))
		{
			Debug.LogError ("Game Throttle File not set on Copernicus object");	
		}
	}
	
	/// <summary>
	/// Wrapper interface to the Json parser
	/// </summary>
	public abstract class IJson : MonoBehaviour
	{
		/// <summary>
		/// Being a MonoBehaviour subclass, an implementation can be assigned to Jsonizer in the
		/// Unity inspector.
		/// </summary>
		public abstract string jsonEncode( object json );
		public abstract object jsonDecode( string json );
	}
			
}

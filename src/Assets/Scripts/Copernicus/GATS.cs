/*
 * Downloads and caches per-metric sampling thresholds for Copernicus. Update counts down and, once
 * the countdown expires, starts loadDataFromGatsCoroutine on the given MonoBehaviour, which
 * fetches the throttle file, keeps its Throttles table and marks the instance initialized.
 * GetSamplingValueFor reads that table, returning 1 before initialization and otherwise the
 * entry's value or 0.
 */
using System;
using System.Collections;
using UnityEngine;

public class GATS
{
	private static readonly String GATS_BASE_URL = "http://gats.example";
	private static readonly String GATS_VERSION = "v2";

	private String mGameThrottleFile;
	private Copernicus.IJson mJson;

	private IDictionary mThrottleValues = null;
	private static readonly float GATS_REFRESH_TIME = 300f;
	private float mRefreshCountdown;
	private bool mIsInitialized = false;

	public GATS(String inGameThrottleFile, Copernicus.IJson inJson)
	{
		mGameThrottleFile = inGameThrottleFile;
		mJson = inJson;
	}

	private static readonly float DEFAULT_THROTTLE_VALUE = 0.0f;

	/// <summary>
	/// A key missing from the table, an entry without a value, or a null table after a failed fetch
	/// all yield 0; Copernicus keeps a metric only while its sampling key is below this, so such
	/// metrics are dropped.
	/// </summary>
	public float GetSamplingValueFor(String key)
	{
		// If we haven't loaded a value yet, default to 100%
		if (!isInitialized())
		{
			return 1f;
		}

		float result = DEFAULT_THROTTLE_VALUE;

		if (mThrottleValues != null && mThrottleValues.Contains (key))
		{
			IDictionary throttle = mThrottleValues[key] as IDictionary;
			if (throttle.Contains ("value"))
			{
				result = Convert.ToSingle(throttle["value"]);
			}
		}
		return result;
	}

	public bool isInitialized()
	{
		return mIsInitialized;
	}
	public void Update(MonoBehaviour parent)
	{
		mRefreshCountdown -= Time.deltaTime;
		// The countdown starts at 0, so the first call starts a fetch; later fetches follow every
		// 300 seconds.
		if (mRefreshCountdown <= 0)
		{
			Debug.Log ("Loading GATS throttle values");
			parent.StartCoroutine(loadDataFromGatsCoroutine ());
			mRefreshCountdown = GATS_REFRESH_TIME;
		}
	}

	protected String getGatsUrl()
	{
		// For a throttle file named t.json this gives the base URL followed by /v2/t.json.
		return GATS_BASE_URL + "/" + GATS_VERSION + "/" + mGameThrottleFile;
	}

	public IEnumerator loadDataFromGatsCoroutine()
	{
		WWW www = new WWW (getGatsUrl ());
		yield return www;
		// On a download error the previously loaded table is kept, yet the instance is still
		// marked initialized below.
		if (www.error == null)
		{
			String gatsJson = www.text;
			
			// Attempt to parse the json string input
			IDictionary result = mJson.jsonDecode(gatsJson) as IDictionary;

			// Pull the throttle values we're interested in
			if (result != null)
			{
				mThrottleValues = result ["Throttles"] as IDictionary;
			}
		}
		else
		{
			Debug.LogWarning("Unable to read from GATS server: " + www.error);
		}
		mIsInitialized = true;
	}
}

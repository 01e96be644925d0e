/*
 * Sends the DeviceQualitySetting RTPC to Wwise once at Start, using the preset's integer value;
 * UpdateDeviceAudioQualitySettings sets Low, so the value sent is 0.
 */
using UnityEngine;

public class AudioQualityManager : MonoBehaviour
{
	public enum AudioQualityPreset : int
	{
		High = 100,
		Normal = 50,
		Low = 0
	}

	private AudioQualityPreset AudioQuality = AudioQualityPreset.Normal;

	//High quality phone settings
	private int AndroidHighQualityProcessorThreshold = 6;
	private int AndroidHighQualityMemoryThreshold = 2000;
	
	//Normal quality phone settings
	private int AndroidNormalQualityProcessorThreshold = 2;
	private int AndroidNormalQualityMemoryThreshold = 768;
	
	// Use this for initialization
	void Start ()
	{	
		UpdateDeviceAudioQualitySettings();
	}

	private void UpdateDeviceAudioQualitySettings()
	{
		AudioQuality = AudioQualityPreset.Low;
		AkSoundEngine.SetRTPCValue("DeviceQualitySetting", (float)AudioQuality);
	}
}

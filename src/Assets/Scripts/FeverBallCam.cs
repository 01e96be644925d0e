/*
 * Turns the fever ball camera on or off and tells any listeners the new enabled state.
 */
using UnityEngine;

public class FeverBallCam : MonoBehaviour
{
	public event System.Action<bool> OnFeverBallCameraEnabled;

	public Camera feverBallCamera;
	public SlideInAndOut slide;

	public void EnableCamera(bool enabled)
	{
		feverBallCamera.enabled = enabled;
		if (OnFeverBallCameraEnabled != null)
		{
			OnFeverBallCameraEnabled(enabled);
		}
	}
}

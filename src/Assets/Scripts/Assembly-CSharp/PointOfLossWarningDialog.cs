using UnityEngine;

/// <summary>
/// Handles the point-of-loss warning dialog
/// </summary>
public class PointOfLossWarningDialog : MonoBehaviour
{
	[HideInInspector]
	public System.Action declineWawrningCallback;

	/// <summary>
	/// Destroy this dialog if the client closes with the close button.
	/// </summary>
	public void OnCloseButtonClicked()
	{
		DestroyObject(gameObject);
	}

	/// <summary>
	/// Invokes warning declined action completely and destroys this dialog
	/// </summary>
	public void OnGiveUpButtonClicked()
	{
		if (declineWawrningCallback != null)
		{
			declineWawrningCallback();
		}
		
		DestroyObject(gameObject);
	}
}

/*
 * Failure dialog whose label text is set by its creator; closing it destroys it.
 */
using UnityEngine;

public class CoinPurchaseFailed : MonoBehaviour {
	
	public UILabel label;
	
	public void OnCloseButtonClicked() {
		Destroy(gameObject);
	}
}

/*
 * Shows the coin balance and a sale countdown, both refreshed every frame from Update. A balance
 * change restarts a 50-frame animation that moves the shown number toward the real balance,
 * clamped so it never passes it, and snaps to the exact value on the last frame. The countdown is
 * shown only when game data tunables enable a sale for a product that is currently on sale;
 * otherwise it is hidden. The add-coin button opens the purchase dialog, and any resulting balance
 * change is picked up by the per-frame poll.
 */
using UnityEngine;
using System.Collections.Generic;

public class MetaMapCoinUI : MonoBehaviour
{
	private const int CoinBalanceCountFrames = 50;

	public GameObject saleTimer;
	public UILabel coinBalance;
	public UILabel timeLabel;

	private long _currentDisplayCoinBalance;
	private long _targetDisplayCoinBalance;
	/// <summary>
	/// Equal to CoinBalanceCountFrames when idle; reset to 0 when the real balance changes.
	/// </summary>
	private int _coinFrameCounter;

	void Start()
	{
		_currentDisplayCoinBalance = SharedManagers.transactionDecider.coinManager.GetCurrentBalance();
		_targetDisplayCoinBalance = _currentDisplayCoinBalance;
		_coinFrameCounter = CoinBalanceCountFrames;

		saleTimer.SetActive(false);
		coinBalance.text = ScoreUIController.FormatScoreString((int)_currentDisplayCoinBalance);
	}

	/// <summary>
	/// Any failed condition falls through to hide the timer; a null timeLabel also ends hidden
	/// because the early return is skipped.
	/// </summary>
	private void UpdateSaleTimer()
	{
		Dictionary<string, object> saleTimeDef = GameDataTunables.GetSaleTimerDef();
		bool preferCoins = SharedManagers.transactionDecider.PreferCoins();

		if (saleTimeDef != null && preferCoins)
		{
			if (saleTimeDef.ContainsKey("enabled"))
			{
				bool enabled = false;
				// An unparseable value leaves enabled false.
				bool.TryParse(saleTimeDef["enabled"].ToString(), out enabled);

				if (enabled)
				{
					if (saleTimeDef.ContainsKey("pid"))
					{
						string pid = saleTimeDef["pid"].ToString();

						if (pid != null)
						{
							IACProduct product = SharedManagers.catalogManager.GetProduct(pid);

							if (product != null && product.IsOnSale())
							{
								long saleEndTimeStamp = product.saleEndTimestamp;
								if (saleEndTimeStamp > 0)
								{
									saleTimer.SetActive(true);

									// Seconds since the Unix epoch in UTC, obtained as epoch minus
									// now and negated.
									double currentTimestamp = new System.DateTime(1970, 1, 1).Subtract(System.DateTime.UtcNow).TotalSeconds * -1;
									int time_remaining = (int)(saleEndTimeStamp - (long)currentTimestamp);
									// Example: 3725 seconds left gives 1 hour, 2 minutes and 5
									// seconds, shown as 01, 02, 05.
									int h = (time_remaining / 3600);
									time_remaining -= h * 3600;
									int m = time_remaining / 60;
									time_remaining -= m * 60;
									int s = time_remaining;

									if (timeLabel != null)
									{
										timeLabel.text = string.Format(
											SharedManagers.localizationManager.GetLocalizedString("MTX_SALE_ENDS_TIMER_TEXT"),
											h.ToString("D2"),
											m.ToString("D2"),
											s.ToString("D2"));
										return;
									}
								}
							}
						}
					}
				}
			}
		}
		
		saleTimer.SetActive(false);
	}

	private void UpdateCoinUI()
	{
		UpdateSaleTimer ();

		TransactionDecider transactionDecider = SharedManagers.transactionDecider;
		long currentBalance = transactionDecider.coinManager.GetCurrentBalance();
		
		if (currentBalance != _targetDisplayCoinBalance)
		{
			_coinFrameCounter = 0;
			_targetDisplayCoinBalance = currentBalance;
		}

		if (_coinFrameCounter >= CoinBalanceCountFrames) // Done animating
		{
			return;
		}
		else
		{
			// The remaining difference is spread over the frames left, so the steps are even and
			// the target is reached on the last frame. Integer division truncates: a difference of
			// 30 with 50 frames left gives 0 per frame until 30 frames remain, then 1.
			long change = (_targetDisplayCoinBalance - _currentDisplayCoinBalance) / (CoinBalanceCountFrames - _coinFrameCounter);
			_currentDisplayCoinBalance += change;

			// Clamps against the live balance so the shown number never overshoots it.
			if (change > 0)
			{
				if (_currentDisplayCoinBalance > currentBalance)
				{
					_currentDisplayCoinBalance = currentBalance;
				}
			}
			else if (change < 0)
			{
				if (_currentDisplayCoinBalance < currentBalance)
				{
					_currentDisplayCoinBalance = currentBalance;
				}
			}

			coinBalance.text = ScoreUIController.FormatScoreString((int)_currentDisplayCoinBalance);

			_coinFrameCounter++;

			// Snaps to the exact balance so truncation leaves no remainder.
			if (_coinFrameCounter >= CoinBalanceCountFrames)
			{
				_currentDisplayCoinBalance = currentBalance;
				_targetDisplayCoinBalance = currentBalance;
				coinBalance.text = ScoreUIController.FormatScoreString((int)currentBalance);
			}
		}
	}

	void Update()
	{
		UpdateCoinUI();
	}
	
	/// <summary>
	/// The callbacks are empty, so the result of the dialog needs no handling here.
	/// </summary>
	public void OnAddCoinPressed() 
	{
		System.Action purchaseSucceededCallback = () => 
		{
		};
		
		System.Action<string> purchaseFailedCallback = (string itemID) => 
		{
		};
		
		System.Action<string> purchaseCancelledCallback = (string itemID) => 
		{
		};

		System.Action<string> noPurchasesAvailableCallback = (string itemID) => 
		{
		};

		SharedManagers.uiHelper.ShowPurchaseDialog(purchaseSucceededCallback, purchaseFailedCallback, purchaseCancelledCallback, noPurchasesAvailableCallback);
	}	
}

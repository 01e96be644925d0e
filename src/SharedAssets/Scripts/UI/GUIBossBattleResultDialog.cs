/*
 * Shows how a boss battle ended. On a win the player's frame is kept on top and the boss's below,
 * and on a loss the other way round; both scores then count up from zero and the winner's name is
 * enlarged. SetBossBattleResult is the entry point: it picks frames, texts and portraits, then
 * starts an iTween value tween whose start, update and complete handlers are called by method name
 * on this object. Start reads from tunables whether a loss offers a rebattle, and an A/B test can
 * later override it, which reruns SetBossBattleResult with the stored result. The confirm button
 * either opens a purchase confirmation for the rebattle or closes the dialog and raises OnNext.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Groups the widgets of one frame so the player and the boss can each be given a top or bottom
/// frame.
/// </summary>
[Serializable]
public class BossBattleFrameData
{
	public GameObject frame;
	public UISprite background;
	public UISprite portrait;
	public UILabel masterName;
	public UILabel masterScore;
}

public class GUIBossBattleResultDialog : MonoBehaviour, ABTestable
{
	/// <summary>
	/// Key in the A/B test variables that switches rebattle on or off.
	/// </summary>
	private const string ABTestVariableBossBattleRebattle = "boss_battle_rebattle";
	
	/// <summary>
	/// Raised by OnGiveUpButtonRelease, after Destroy has been requested.
	/// </summary>
	public event Action OnNext;

	/// <summary>
	/// Two of these four frames are hidden for each result.
	/// </summary>
	public BossBattleFrameData	playerTopFrame;
	public BossBattleFrameData	playerBottomFrame;
	public BossBattleFrameData	bossTopFrame;
	public BossBattleFrameData	bossBottomFrame;

	public UILabel				titleText;
	public UILabel				confirmButtonText;
	public UILabel				giveUpButtonText;

	public UIAtlas				bossPortraitAtlas;
	public String				bossWinPortraitSprite;
	public String				bossLossPortraitSprite;

	/// <summary>
	/// Delay and duration in seconds for the iTween score count.
	/// </summary>
	public float				scoreTallyDelay;
	public float				scoreTallyTime;

	/// <summary>
	/// Duration in seconds, and the x and y scale reached by the winner's name.
	/// </summary>
	public float				scoreScaleTime;
	public float				scoreScaleFactor;

	public GameObject			giveUpButton;

	public GameObject			purchasePrefab;

	/// <summary>
	/// Stored so ApplyABTestVariables can rerun the setup.
	/// </summary>
	private int					_playerPoints;
	private int					_bossPoints;

	private const string		ScoreLocalizationID = "UIBossBattleResultMasterScore";
	private const string		WinLocalizationID = "UIBossBattleResultWin";
	private const string		LossLocalizationID = "UIBossBattleResultLoss";
	private const string		NextLocalizationID = "UIBossBattleResultNext";
	private const string		RetryLocalizationID = "UIBossBattleResultRetry";
	private const string		GiveUpLocalizationID = "UIBossBattleResultBtnGiveUp";
	private const string		VSLocalizationID = "UIBossBattleResultVS";

	/// <summary>
	/// Point to whichever top or bottom frames stay visible for this result.
	/// </summary>
	private BossBattleFrameData	_bossFrame;
	private BossBattleFrameData	_playerFrame;

	/// <summary>
	/// Rebattle stays on unless a tunable or an A/B test turns it off.
	/// </summary>
	private bool				_rebattleEnabled = true;
	private bool				_playerWon = true;

	private void Start()
	{
		if (GameDataTunables.IsGameDataTunablesEnabled())
		{
			bool? rebattleEnabled;
			GameDataTunables.IsBossRebattleEnabled(Managers.boardManager.levelDescriptiveName, out rebattleEnabled);
			// A missing tunable leaves the default unchanged.
			if (rebattleEnabled.HasValue)
			{
				_rebattleEnabled = rebattleEnabled.Value;
			}
		}

		ABTestManager manager = SharedManagers.abTestManager;
		// Registering lets the A/B test manager call ApplyABTestVariables; OnDestroy unregisters.
		manager.RegisterTestable(this);
	}

	private void OnDestroy()
	{
		ABTestManager manager = SharedManagers.abTestManager;
		manager.UnregisterTestable(this);
	}

	public void SetBossBattleResult(bool playerWon, int playerPoints, int bossPoints)
	{
		_playerWon = playerWon;
		_playerPoints = playerPoints;
		_bossPoints = bossPoints;

		var bossName = Managers.bossBattleManager.bossMasterPower.GetLocalizedName();

		if(playerWon)
		{
			playerBottomFrame.frame.SetActive(false);
			bossTopFrame.frame.SetActive(false);

			titleText.text = SharedManagers.localizationManager.GetLocalizedString(WinLocalizationID);
			// A win never offers give-up.
			giveUpButton.SetActive(false);

			_bossFrame = bossBottomFrame;
			_playerFrame = playerTopFrame;
		}
		else
		{
			playerTopFrame.frame.SetActive(false);
			bossBottomFrame.frame.SetActive(false);

			Dictionary<String, String> loseSubs = new Dictionary<string, string>();
			// Fills the boss's name into the loss title.
			loseSubs["{MASTER}"] = bossName;

			titleText.text = SharedManagers.localizationManager.GetLocalizedString(LossLocalizationID, loseSubs);

			// Give-up appears only for a loss with rebattle on, and OnConfirmButtonRelease tests
			// this same flag.
			if(_rebattleEnabled)
			{
				giveUpButton.SetActive(true);

				giveUpButtonText.text = SharedManagers.localizationManager.GetLocalizedString(GiveUpLocalizationID);
			}
			else
			{
				giveUpButton.SetActive(false);
			}

			_bossFrame = bossTopFrame;
			_playerFrame = playerBottomFrame;
		}

		AssignPortraitSprites(playerWon);

		// Scores start at zero because the tally counts them up.
		_playerFrame.masterScore.text = ScoreUIController.FormatScoreString(0);
		_playerFrame.masterName.text = Managers.bossBattleManager.playerMasterPower.GetLocalizedName();

		_bossFrame.masterScore.text = ScoreUIController.FormatScoreString(0);
		_bossFrame.masterName.text = bossName;

		// Override button name if we are doing a rebattle
		String rebattleKey = RetryLocalizationID;
		// For a loss with rebattle, the label is a localized format string with the boss's name as
		// {0}; otherwise it is the localized Next or Retry text.
		if(!playerWon && _rebattleEnabled)
		{
			String rebattleId = SharedManagers.localizationManager.GetLocalizedString( "RebattleBossLevelBtnID" );
			rebattleKey = String.Format (rebattleId, bossName);
			confirmButtonText.text = rebattleKey;
		}
		else
		{
			confirmButtonText.text = SharedManagers.localizationManager.GetLocalizedString(playerWon ? NextLocalizationID : rebattleKey);
		}

		// Each call starts a new tally tween.
		DoScoreTally();
	}

	/// <summary>
	/// The player's atlas and sprites come from its master, and the boss's from this component; the
	/// winner gets its win sprite and the loser its loss sprite.
	/// </summary>
	private void AssignPortraitSprites(bool playerWon)
	{
		MasterPower playerMaster = Managers.bossBattleManager.playerMasterPower;

		_playerFrame.portrait.atlas = playerMaster.portraitAtlas;
		_playerFrame.portrait.spriteName =
			playerWon ? playerMaster.winPortraitSprite : playerMaster.lossPortraitSprite;

		_bossFrame.portrait.atlas = bossPortraitAtlas;
		_bossFrame.portrait.spriteName =
			playerWon ? bossLossPortraitSprite : bossWinPortraitSprite;
	}

	/// <summary>
	/// Tweens a value from 0 to 1 over scoreTallyTime after scoreTallyDelay; iTween finds the
	/// handlers by name on gameObject, so renaming them stops the callbacks.
	/// </summary>
	private void DoScoreTally()
	{
		Hashtable hash = new Hashtable();
		hash.Add("from", 0.0f);
		hash.Add("to", 1.0f);
		hash.Add("time", scoreTallyTime);
		hash.Add("delay", scoreTallyDelay);
		hash.Add("onstart", "SoundScoreTallyStart");
		hash.Add("onupdate", "DoScoreTallyUpdate");
		hash.Add("onupdatetarget", gameObject);
		hash.Add("oncomplete", "DoScoreTallyComplete");
		hash.Add("oncompletetarget", gameObject);
		iTween.ValueTo(gameObject, hash);
	}

	private void SoundScoreTallyStart()
	{
		Managers.soundManager.PlayBossScoreTallyStart(_playerWon);
	}

	private void DoScoreTallyUpdate(float newValue)
	{
		// The truncating cast means 12345 points at 0.5 shows 6172.
		int playerScore = (int)(_playerPoints * newValue);
		int bossScore = (int)(_bossPoints * newValue);

		_playerFrame.masterScore.text = ScoreUIController.FormatScoreString(playerScore);
		_bossFrame.masterScore.text = ScoreUIController.FormatScoreString(bossScore);
	}

	private void DoScoreTallyComplete()
	{
		Managers.soundManager.PlayFeverScoreTallyStop();

		if(_playerWon)
		{
			DoWinScaleTween(_playerFrame);
		}
		else
		{
			DoWinScaleTween(_bossFrame);
		}
	}

	/// <summary>
	/// Enlarges the winner's name to scoreScaleFactor in x and y over scoreScaleTime, keeping z at
	/// 1.
	/// </summary>
	private void DoWinScaleTween(BossBattleFrameData winnersFrame)
	{
		Hashtable hash = new Hashtable();
		hash.Add("time", scoreScaleTime);
		hash.Add("scale", new Vector3(scoreScaleFactor, scoreScaleFactor, 1.0f));
		hash.Add("oncomplete", "DoWinScaleTweenComplete");
		hash.Add("oncompletetarget", gameObject);
		iTween.ScaleTo(winnersFrame.masterName.gameObject, hash);
	}

	/// <summary>
	/// Snaps the name back to normal scale as soon as the tween ends.
	/// </summary>
	private void DoWinScaleTweenComplete()
	{
		if(_playerWon)
		{
			_playerFrame.masterName.transform.localScale = Vector3.one;
		}
		else
		{
			_bossFrame.masterName.transform.localScale = Vector3.one;
		}
	}
	
	public void OnConfirmButtonRelease()
	{
		// True only for a loss with rebattle on; a null purchasePrefab makes the button do
		// nothing.
		if(giveUpButton.active)
		{
            // prompt the user to confirm whether they know what they're doing
            if (purchasePrefab != null)
			{
                GameObject prefab = Instantiate(purchasePrefab) as GameObject;
                var dialog = prefab.GetComponent<BossBattlePurchaseConfirmationDialog>();
                // Confirming reloads the level for a rebattle; cancelling acts like give-up.
                dialog.purchaseConfirmedCallback = PurchaseConfirmedCallback;
				dialog.canceledCallback = PurchaseDeniedCallback;
            }
		}
		else
		{
			OnGiveUpButtonRelease();
		}
	}

	private void PurchaseConfirmedCallback()
	{
		SharedManagers.levelManager.ReloadCurrentLevel();
	}

	private void PurchaseDeniedCallback()
	{
		OnGiveUpButtonRelease();
	}
	
	public void OnGiveUpButtonRelease()
	{
		// Unity destroys the object at the end of the frame, so OnNext still runs after this.
		Destroy(gameObject);

		if(OnNext != null)
		{
			OnNext();
		}
	}
	
	public string GetABTestResourceID()
	{
		return "abtest_boss_battle";
	}
	
	/// <summary>
	/// If the key is present, it converts the value into _rebattleEnabled and reruns the setup with
	/// the stored result; run before SetBossBattleResult, this shows the defaults, a win with zero
	/// points.
	/// </summary>
	public void ApplyABTestVariables(Dictionary<string, string> variables)
	{
		if(variables.ContainsKey(ABTestVariableBossBattleRebattle))
		{
			string rebattleValue = variables[ABTestVariableBossBattleRebattle];
			ABTestManager.TryConvertValueAbsolute(rebattleValue, ref _rebattleEnabled);

			// override current eligibility
			SetBossBattleResult(_playerWon, _playerPoints, _bossPoints);
		}
	}
}

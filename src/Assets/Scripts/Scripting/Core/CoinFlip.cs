/*
 * Runs a coin-flip animation whose result is decided up front. Activate picks the free-ball or
 * turn sprite pair, resets the coin and rolls the outcome. Update then spins the coin for
 * spinTime, reveals the outcome, waits postSpinTime, calls onCompleteCallback and hides the
 * object. The win chance comes from outcomeProbabilityCallback, whose default picks a rate by ball
 * count, and A/B test variables may replace both rates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CoinFlip : MonoBehaviour, ABTestable
{
	private const string ABTestVariableCoinFlipSuccessRate = "coin_flip_success_rate";

	private const string ABTestVariableCoinFlipSuccessRateZeroBalls = "coin_flip_success_rate_zero_balls";

	private const float MinCoinFlipSuccessRate = 0f;

	public bool alwaysWinFirstFlip = true;

	public GameObject freeBallSprite;

	public GameObject noBallSprite;

	public GameObject yourTurnSprite;

	public GameObject theirTurnSprite;

	public GameObject textPlacement;

	public float spinSpeed;

	public float spinTime;

	public float postSpinTime;

	public float successRate;

	public float successRateZeroBalls;

	private float _timeRemaining;

	private bool _spinning;

	private bool _firstFlip = true;

	private bool _outcome;

	private GameObject positiveOutcomeSprite;

	private GameObject negativeOutcomeSprite;

	public Action<bool> onCompleteCallback;

	public Func<float> outcomeProbabilityCallback;

	private void Awake()
	{
		// With zero or fewer balls on the board the zero-ball rate is used; the callback is public
		// and can be swapped for another source.
		this.outcomeProbabilityCallback = (() => (Managers.boardManager.ballCount <= 0) ? this.successRateZeroBalls : this.successRate);
		SharedManagers.abTestManager.RegisterTestable(this);
	}

	private void OnDestroy()
	{
		SharedManagers.abTestManager.UnregisterTestable(this);
	}

	private void Start()
	{
		// The object stays hidden until Activate turns it on.
		base.gameObject.SetActive(false);
	}

	public void Activate(bool freeBallFlip)
	{
		base.gameObject.SetActive(true);
		Managers.soundManager.CoinFlipStart();
		if (freeBallFlip)
		{
			this.positiveOutcomeSprite = this.freeBallSprite;
			this.negativeOutcomeSprite = this.noBallSprite;
			this.yourTurnSprite.SetActive(false);
			this.theirTurnSprite.SetActive(false);
			// Only free-ball flips are counted here.
			MetricsManager.telemetry_cf++;
		}
		else
		{
			this.positiveOutcomeSprite = this.yourTurnSprite;
			this.negativeOutcomeSprite = this.theirTurnSprite;
			this.freeBallSprite.SetActive(false);
			this.noBallSprite.SetActive(false);
		}
		Vector3 localPosition = base.transform.localPosition;
		base.transform.localPosition = new Vector3(0f, 0f, localPosition.z);
		this._timeRemaining = this.spinTime;
		this._spinning = true;
		this.positiveOutcomeSprite.SetActive(true);
		this.negativeOutcomeSprite.SetActive(true);
		base.transform.rotation = Quaternion.identity;
		this.negativeOutcomeSprite.renderer.enabled = true;
		this.positiveOutcomeSprite.renderer.enabled = true;
		this.positiveOutcomeSprite.transform.rotation = Quaternion.identity;
		// Turning the positive sprite 180 degrees about the up axis puts the two sprites on
		// opposite faces of the coin, which spins about that same axis.
		this.positiveOutcomeSprite.transform.Rotate(Vector3.up, 180f);
		// With alwaysWinFirstFlip set, the first flip on this instance is a win and skips the
		// roll.
		if (this.alwaysWinFirstFlip && this._firstFlip)
		{
			this._firstFlip = false;
			this._outcome = true;
		}
		else
		{
			float successProbability = this.outcomeProbabilityCallback();
			// Random.value is drawn from 0 to 1, so a probability of 0.3 wins about 30% of flips
			// and 0 never wins.
			this._outcome = (UnityEngine.Random.value < successProbability);
		}
	}

	private void Update()
	{
		if (this._timeRemaining > 0f)
		{
			this._timeRemaining -= Time.deltaTime;
			if (this._spinning)
			{
				// spinSpeed is in turns per second: at 2 turns and a 0.02 s frame the coin turns
				// 14.4 degrees.
				float degrees = 360f * this.spinSpeed * Time.deltaTime;
				base.transform.Rotate(Vector3.up, degrees);
				// When the spin time runs out the same countdown is reused for the reveal;
				// postSpinTime must be above zero or the outer check stops and the callback never
				// fires.
				if (this._timeRemaining < 0f)
				{
					this._spinning = false;
					this._timeRemaining = this.postSpinTime;
					base.transform.rotation = Quaternion.identity;
					Managers.soundManager.CoinFlipOutcome(this._outcome);
					if (this._outcome)
					{
						this.negativeOutcomeSprite.renderer.enabled = false;
						this.positiveOutcomeSprite.renderer.enabled = true;
						this.positiveOutcomeSprite.transform.rotation = Quaternion.identity;
					}
					else
					{
						this.negativeOutcomeSprite.renderer.enabled = true;
						this.positiveOutcomeSprite.renderer.enabled = false;
					}
				}
			}
			else if (this._timeRemaining < 0f)
			{
				if (this.onCompleteCallback != null)
				{
					this.onCompleteCallback(this._outcome);
				}
				base.gameObject.SetActive(false);
			}
		}
	}

	public string GetABTestResourceID()
	{
		return null;
	}

	public void ApplyABTestVariables(Dictionary<string, string> variables)
	{
		// Only the two known rate keys are applied; any other key is ignored.
		foreach (string key in variables.Keys)
		{
			string valueString = variables[key];
			switch (key)
			{
			case ABTestVariableCoinFlipSuccessRate:
				ABTestManager.TryConvertValueAbsolute(valueString, ref this.successRate, MinCoinFlipSuccessRate);
				break;
			case ABTestVariableCoinFlipSuccessRateZeroBalls:
				ABTestManager.TryConvertValueAbsolute(valueString, ref this.successRateZeroBalls, MinCoinFlipSuccessRate);
				break;
			}
		}
	}
}

/*
 * Turns on a camera view that follows the guide's hit object when the wheel is touched or the
 * board is held with little motion, and turns it off after fast motion or a delay. Each Update
 * first runs UpdateAndCheckActivationConditions, which keeps a slow-touch timer and a deactivation
 * countdown and calls SetFollowerActive. Update then fades the render surface and frame in and
 * eases toward the hit point while active, or fades them out and hides the surface. Start caches
 * the Camera and must run first.
 */
using UnityEngine;

public class GuideHitFollower : MonoBehaviour {
	public GameObject renderSurface;
	public GameObject frame;
	public float tweenSpeed = 0.1f;
	public float fadeSpeed = 0.05f;
	public float touchMotionThreshold = 0.012f;
	public float touchActivationTime = 1.0f;
	public float delayBeforeDeactivation = 1.0f;

	private float _lengthOfSlowBoardTouch;
	private float _timeUntilDeactivation;

	private bool _isFollowerActive;
	private Camera _myCamera;
	
	// Use this for initialization
	void Start () {
		transform.position = new Vector3(0, 0, transform.position.z);
		renderSurface.SetActive(false);
		_isFollowerActive = false;
		_myCamera = GetComponent<Camera>();
		_myCamera.enabled = false;
	}
	
	/// <summary>
	/// The frame sprite takes the render surface's RGB, not its own colour, with the new alpha.
	/// </summary>
	void SetAlpha(float value) {
		Color original = renderSurface.renderer.material.color;
		renderSurface.renderer.material.color = new Color(original.r, original.g, original.b, value);
		frame.GetComponent<tk2dSprite>().color = new Color(original.r, original.g, original.b, value);
	}

	float GetAlpha() {
		return renderSurface.renderer.material.color.a;
	}
	
	/// <summary>
	/// Activation snaps to the hit point's x/y while keeping this z, so the easing in Update starts
	/// on target.
	/// </summary>
	public void SetFollowerActive(bool active = true) {
		if (_isFollowerActive == active) {
			return;
		}
		
		if (!_isFollowerActive) {
			_isFollowerActive = active;
			GameObject hit = Managers.objectRegistry.activeShooter.guideHitObject;
			transform.position = new Vector3(hit.transform.position.x, hit.transform.position.y, transform.position.z);
			_myCamera.enabled = true;
		} else {
			_isFollowerActive = active;
			_myCamera.enabled = false;
		}
	}

	protected void UpdateAndCheckActivationConditions() {
		GameObject hit = Managers.objectRegistry.activeShooter.guideHitObject;
		TouchTargetController tt = Managers.objectRegistry.touchTarget;

		// condition to activate
		bool holdActivation = tt.IsTouched() && _lengthOfSlowBoardTouch > touchActivationTime; // board is touched and interacted with slowly
		bool slowInput = tt.IsTouched() && tt.GetMotionLevel() < touchMotionThreshold;
		bool fastInput = tt.IsTouched() && tt.GetMotionLevel() >= touchMotionThreshold;

		// Only the slow-touch conditions depend on the "Zoom on hold" preference; fastInput does
		// not, so fast motion can still deactivate.
		holdActivation &= Preferences.Should("Zoom on hold");
		slowInput &= Preferences.Should("Zoom on hold");
		
		// Any frame without slow input resets the timer, so activation needs an unbroken slow
		// touch; the hold check above reads last frame's total.
		if (slowInput) {
			_lengthOfSlowBoardTouch += Time.deltaTime;
		} else {
			_lengthOfSlowBoardTouch = 0;
		}
		
		bool conditionsMet = false;
		conditionsMet |= Managers.objectRegistry.wheel.IsTouched();
		conditionsMet |= holdActivation;
		conditionsMet &= hit.activeInHierarchy;
		conditionsMet &= !_isFollowerActive;

		if (Managers.bossBattleManager.isBossBattleActive && Managers.bossBattleManager.isBossControllingShooter) {
			conditionsMet = false;
		}
		
		if (conditionsMet) {
			SetFollowerActive();
		}
		
		// condition to deactivate
		bool canDisable = !(slowInput || Managers.objectRegistry.wheel.IsTouched());
		canDisable &= _isFollowerActive;
		// Fast motion deactivates at once; otherwise the countdown must fall below zero, and it is
		// tested before this frame's decrement.
		bool deactivate = canDisable && (fastInput || _timeUntilDeactivation < 0);
		
		if (canDisable) {
			_timeUntilDeactivation -= Time.deltaTime;
		} else {
			_timeUntilDeactivation = delayBeforeDeactivation;
		}
		
		if (deactivate) {
			SetFollowerActive(false);
		}	
	}
	
	// Update is called once per frame
	void Update () {
		GameObject hit = Managers.objectRegistry.activeShooter.guideHitObject;
		UpdateAndCheckActivationConditions();
		
		// not showing for bjorn for visual clarity was requested.
		if (_isFollowerActive && hit.activeInHierarchy && !Managers.masterPowersManager.IsActive(MasterPowersManager.MasterPowerID.BJORN)) {
			if (!renderSurface.activeSelf) {
				renderSurface.SetActive(true);
			}
			
			// Moves alpha fadeSpeed of the way to 1 each frame: with 0.05 it goes 0, 0.05, 0.0975,
			// and is set to 1 once past 0.99.
			float alpha = (1 - fadeSpeed) * GetAlpha() + fadeSpeed;
			SetAlpha(alpha);
			
			if (alpha > .99f) {
				SetAlpha(1);
			}
			
			transform.position = (1 - tweenSpeed) * transform.position + tweenSpeed * new Vector3(hit.transform.position.x, hit.transform.position.y, transform.position.z);
		} else {
			// Fading out multiplies alpha by (1 - fadeSpeed) each frame; once it is under 0.01,
			// alpha is zeroed and the surface deactivated.
			if (renderSurface.activeSelf && GetAlpha() < 0.01f) {
				SetAlpha(0);
				renderSurface.SetActive(false);
			}

			SetAlpha((1 - fadeSpeed) * GetAlpha());
		}
	}
}

/*
 * Power that lets the player drag the bucket horizontally and launches a phoenix from it when the
 * bucket frees a ball. Activation subscribes to the board's free-ball event, spawns a rail, hands
 * the bucket to manual control, rolls a random launch angle shown on the bucket's rocket preview
 * and plays a short slow-motion intro. Each shot setup shows the bucket touch target and rerolls
 * the angle while turns remain; firing the ball hides it. A freed ball holds the board's
 * shot-complete lock until the phoenix finishes, and deactivation waits for that before undoing
 * the setup.
 */
using System.Collections;
using TouchScript.Gestures;
using UnityEngine;

public class DraggableBucket : MasterPower {
    public float phoenixActivationDelay = 0.2f;
    public float phoenixAngleRange = 20f;

    public GameObject touchTargetBucketPrefab;
    public GameObject bucketPhoenixPrefab;
    public GameObject bucketRailPrefab;

    private MasterPowerInShotTouchTargetController _bucketTouchTarget;
    /// <summary>
    /// Degrees, between -phoenixAngleRange and phoenixAngleRange; set by ChoosePhoenixAngle and
    /// read when the phoenix launches.
    /// </summary>
    private float _phoenixAngle;
    /// <summary>
    /// Set when a freed ball spawns phoenixes and cleared when the left phoenix reports its move
    /// complete; DeactivatePower waits on it.
    /// </summary>
    private bool _isPhoenixActive = false;
    private GameObject _railObject;

    public override void ActivationSetup(Peg activatingPeg, PhysShape activatingCollider) {
        Managers.boardManager.OnBucketFreeBall += OnBucketFreeBall;

        _railObject = (GameObject)Instantiate(bucketRailPrefab);

        GetBucket().SetManuallyControlled(true);
        ChoosePhoenixAngle();
        DoActivationCinematic();

        Managers.masterPowersManager.SetTouchTargetEnabled(true);
    }

    public override void DeactivatePower() {
        if (_isPhoenixActive) {
            // Deferring until the phoenix finishes keeps the rail and manual control in place
            // while it is still flying.
            this.InvokeWhenConditionIsTrue(DoDeactivatePower, () => !_isPhoenixActive);
        }
        else {
            DoDeactivatePower();
        }
    }

    private void DoDeactivatePower() {
        // Turns still left mean the power remains in use, so nothing is torn down yet.
        if (_turnsLeftWithMasterPower > 0) {
            return;
        }

        Managers.boardManager.OnBucketFreeBall -= OnBucketFreeBall;

        GetBucket().SetManuallyControlled(false);
        SetBucketTouchTargetEnabled(false);
        Managers.masterPowersManager.SetTouchTargetEnabled(false);
        GetBucket().rocketPreview.SetActive(false);

        Destroy(_railObject);
        _railObject = null;
    }

    private void ChoosePhoenixAngle() {
        // With the default range of 20 this is a float between -20 and 20 degrees.
        _phoenixAngle = Random.Range(phoenixAngleRange * -1f, phoenixAngleRange);
        GameObject guide = GetBucket().rocketPreview;
        guide.SetActive(true);
        // Reset to identity first so the rotation is absolute rather than added to the previous
        // roll.
        guide.transform.localRotation = Quaternion.identity;
        guide.transform.Rotate(0, 0, _phoenixAngle);
    }

    private void DoActivationCinematic() {
        float textDuration = 1f;

        Vector3 jumpPosition = GetBucket().transform.position + new Vector3(0f, 1f, -0.5f);
        // The text is centred horizontally, one unit above and half a unit in front of the bucket.
        jumpPosition.x = 0f;

		GameTextController phoenixText = Managers.gameTextManager.ActivateGameText("Draggable Bucket!", jumpPosition, textDuration, ObjectPoolManager.PoolType.GameText_CoinFlip);
        phoenixText.SetPositionTween(jumpPosition, jumpPosition + Vector3.up, 1f);
        // Tweened values pass through OnStyleShotSlowdownTweenUpdate: going from 1 to 0 over 0.01
        // s drops timeScale from 1 to 0.25 almost at once.
        DoSlowdownTween(1f, 0f, 0.01f);

        // The physics step modifier stays at zero until the delayed callback restores the default
        // step.
        Managers.physLibManager.ApplyTimeStepModifier(0f);
        this.InvokeAsync(textDuration, () => {
            // Ramps the value from 0.3 (timeScale 0.475) back to 1 over one second.
            DoSlowdownTween(0.3f, 1f, 1f);
            Managers.physLibManager.UseDefaultTimeStep();
        });
    }

    private void DoSlowdownTween(float slowdownFrom, float slowdownTo, float time) {
        Hashtable tweenVals = new Hashtable();
        tweenVals.Add("from", slowdownFrom);
        tweenVals.Add("to", slowdownTo);
        tweenVals.Add("time", time);
        // iTween calls this method by name on this gameObject each update, so renaming it breaks
        // the slowdown.
        tweenVals.Add("onupdate", "OnStyleShotSlowdownTweenUpdate");
        tweenVals.Add("onupdatetarget", gameObject);
        iTween.ValueTo(gameObject, tweenVals);
    }

    private void OnStyleShotSlowdownTweenUpdate(float newSlowdownFactor) {
        // Maps 0..1 to a timeScale of 0.25..1; for example 0.5 gives 0.625.
        Time.timeScale = Mathf.Lerp(0.25f, 1f, newSlowdownFactor);
    }

    public override void OnShotSetup() {
        base.OnShotSetup();

        // The general touch target is off while aiming; OnBallShot turns it back on during the
        // shot.
        Managers.masterPowersManager.SetTouchTargetEnabled(false);
        if (_turnsLeftWithMasterPower > 0) {
            SetBucketTouchTargetEnabled(true);
            ChoosePhoenixAngle();
        }
    }

    public override void OnBallShot(bool fromPrimaryShooter) {
        base.OnBallShot(fromPrimaryShooter);

        if (_activeDuringThisShot) {
            Managers.masterPowersManager.SetTouchTargetEnabled(true);
        }
        SetBucketTouchTargetEnabled(false);
    }

    public override void OnPanGesture(PanGesture panGesture) {
        Bucket bucket = GetBucket();
        float newPosition = bucket.transform.position.x;
        // Only the pan's world-space x delta moves the bucket; vertical motion is ignored.
        newPosition += panGesture.WorldDeltaPosition.x;
        bucket.SetPositionX(newPosition);
    }

    private void SetBucketTouchTargetEnabled(bool isEnabled) {
        if (isEnabled) {
            // Created once and reused; later calls only reactivate it.
            if (_bucketTouchTarget == null) {
                GameObject touchTargetGameObject = (GameObject)Instantiate(touchTargetBucketPrefab);
                Transform targetTransform = touchTargetGameObject.transform;
                targetTransform.parent = Managers.objectRegistry.levelObjectsTransform;
                Transform prefabTransform = touchTargetBucketPrefab.transform;
                // Setting parent keeps the world position, so the prefab's local position and
                // scale are reapplied relative to the level objects.
                targetTransform.localPosition = prefabTransform.localPosition;
                targetTransform.localScale = prefabTransform.localScale;
                _bucketTouchTarget = touchTargetGameObject.GetComponent<MasterPowerInShotTouchTargetController>();
            }
            _bucketTouchTarget.gameObject.SetActive(true);
            _bucketTouchTarget.Activate(this);
        }
        else if (_bucketTouchTarget != null) {
            _bucketTouchTarget.Deactivate();
            _bucketTouchTarget.gameObject.SetActive(false);
        }
    }

    private void OnBucketFreeBall() {
        // Held until OnPhoenixMoveComplete releases it, so the shot does not complete while the
        // phoenix is moving.
        Managers.boardManager.shotCompleteLock.Acquire(this);

        GameObject goLeft = (GameObject)Instantiate(bucketPhoenixPrefab);
        GameObject goRight = (GameObject)Instantiate(bucketPhoenixPrefab);

        goLeft.SetActive(false);
        goRight.SetActive(false);

        BucketPhoenix phoenixLeft = goLeft.GetComponent<BucketPhoenix>();
        BucketPhoenix phoenixRight = goRight.GetComponent<BucketPhoenix>();
        phoenixLeft.OnPhoenixMoveComplete += OnPhoenixMoveComplete;
        _isPhoenixActive = true;

        // After phoenixActivationDelay the left phoenix launches from the rocket preview at the
        // chosen angle, and the preview is hidden.
        this.InvokeAsync(phoenixActivationDelay, () => {
            Bucket bucket = Managers.objectRegistry.bucket;
            goLeft.SetActive(true);
            phoenixLeft.Activate(bucket.rocketPreview.transform.position, _phoenixAngle);
            bucket.rocketPreview.SetActive(false);
        });
    }

    private void OnPhoenixMoveComplete() {
        _isPhoenixActive = false;
        Managers.boardManager.shotCompleteLock.Release(this);
    }
}

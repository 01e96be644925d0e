/*
 * Keeps the board's shot-complete lock held by this object while it moves. Motion is judged from a
 * moving average of the object's per-frame displacement, and shot setup and finish events tell it
 * whether a ball is in play.
 */
using UnityEngine;

public class LockShotWhileMoving : MonoBehaviour
{
    private float _calculatedMovingAverage;
    private Vector3 _lastPos = Vector3.zero;
    private float _lastPositionChangeMagnitude;
    private MovingAverage _motionMovingAverage = new MovingAverage( 10, 0.0f );
    public float movementThreshold = 0.01f;
    public int framesBelowMovementThresholdToUnlock = 30;
    
    //The shot complete lock is held while the object's average motion is above movementThreshold,
    //or has not yet stayed below it for framesBelowMovementThresholdToUnlock frames.
    //Once the shot has finished, the lock is released anyway after the object has kept moving
    //for framesMovingWithoutBallToUnlock frames.
    private bool _ballIsActive = true;
    public int framesMovingWithoutBallToUnlock = 360;
    private int _framesBelowMovementThreshold;
    private int _framesMovingWithoutBall;

    private void Start()
    {
        Managers.boardManager.OnShotFinished += HandleOnShotFinished;
        Managers.boardManager.OnShotSetup += HandleOnShotSetup;
    }

    private void Update()
    {
        // Frames with a zero time scale are skipped entirely, so a pause neither adds samples nor
        // advances either counter.
        if(UnityEngine.Time.timeScale == 0.0f)
        {
            return;
        }
        
        // On the first frame _lastPos is the origin, so the first sample is the object's distance
        // from the origin.
        float distanceMoved = (transform.position - _lastPos).magnitude;
        _motionMovingAverage.AddSample(distanceMoved);
        _lastPos = transform.position;
        _calculatedMovingAverage = _motionMovingAverage.GetAverage();

        //lock below
        if(_calculatedMovingAverage <= movementThreshold)
        {
            // Counts consecutive quiet frames; any frame whose average exceeds movementThreshold
            // resets the count.
            _framesBelowMovementThreshold++;
        }
        else
        {
            _framesBelowMovementThreshold = 0;
        }

        if(_ballIsActive)
        {
            _framesMovingWithoutBall = 0;
        }
        else
        {
            // Counts frames since the shot finished; it is reset to zero every frame while a ball
            // is active.
            _framesMovingWithoutBall++;
        }

        // With the defaults, the lock stays held for 30 more frames after the average settles at
        // or below 0.01, and it is released 360 frames after the shot finished even if the object
        // is still moving.
        if(IsMotionMovingAverageOverMovementThreshold()
            && _framesMovingWithoutBall < framesMovingWithoutBallToUnlock)
        {
            Managers.boardManager.shotCompleteLock.Acquire(gameObject);
        }
        else
        {
            Managers.boardManager.shotCompleteLock.Release(gameObject);
        }
    }

    public bool IsMotionMovingAverageOverMovementThreshold()
    {
        // True while the object is moving, or while its quiet streak is still shorter than
        // framesBelowMovementThresholdToUnlock.
        if(_calculatedMovingAverage > movementThreshold
           || _framesBelowMovementThreshold < framesBelowMovementThresholdToUnlock) 
        {
            return true;
        }
        return false;
    }
    
    void HandleOnShotSetup()
    {
        _ballIsActive = true;
    }

    void HandleOnShotFinished(Ball ball, bool ballInBucket, bool coinFlipShot)
    {
        _ballIsActive = false;
    }

    void OnDestroy()
    {
        // Releases the lock so it is not left held by a destroyed object, then unsubscribes from
        // the board events.
        Managers.boardManager.shotCompleteLock.Release(gameObject);
        Managers.boardManager.OnShotFinished -= HandleOnShotFinished;
        Managers.boardManager.OnShotSetup -= HandleOnShotSetup;
    }
}

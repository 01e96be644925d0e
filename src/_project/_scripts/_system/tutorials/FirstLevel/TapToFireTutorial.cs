using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// Raises the cannon to a higher layer and plays a tap-to-fire animation while the player's cannon remains tiltable
// until the player taps to fire.  At that point, the fire animation is concluded instantly.
public class TapToFireTutorial : MonoBehaviour
{
    // z-coordinate for the animation - put everything with the HUD and above everything else,
    // except for the hand, which is further forward on a child of the tutorial parent
    private const float zOffset = -6f;

    // Visual elements - hands, ball, smoke cloud
    public GameObject hand1;
    public GameObject hand2;
    public GameObject ball;
    public ParticleSystem smoke;

    // Convenience variables for the layer-moving fix
    private Transform _cannonOriginalParent;
    private Transform _cannonTransform;
    private float _cannonOriginalZ;

    // Convenience fields to minimize allocation
    private Transform _ballTransform;
    private Vector3 _currentBallPos;
        
    private Transform _hand1Transform;
    private Vector3 _currentHandScale;

    private float _startY;
    private float _endY;

    private Shooter _shooter;

    // Exposed times and distances
    public float tapTime;
    public float shootTime;
    public float shootDistance;

    List<Peg> _pegs;

    private void Start()
    {
        _shooter = Managers.objectRegistry.primaryShooter;
        _startY = _shooter.firePoint.transform.position.y;
        // The ball travels downward: with _startY 2 and shootDistance 5 it ends at y -3. Both
        // values are fixed here, so later cannon movement doesn't change the path.
        _endY = _startY - shootDistance;

        _ballTransform = ball.transform;
        // The ball's x and z stay at this position; only y is animated.
        _currentBallPos = _ballTransform.position;

        // Both are hidden while the demo ball shows, and OnAdvance turns them back on.
        _shooter.firePoint.SetActive(false);
        _shooter.SetGuideHitObjectInvisible(true);
                
        _hand1Transform = hand1.transform;
        _currentHandScale = _hand1Transform.localScale;

        MoveCannonLayer();
        MovePegs(zOffset);

        // The tap and fire tweens chain into each other without end: tap, fire, then tap again.
        StartTapTween();
    }

    #region Explicit Cannon, Pegs Layer Moving
    // Evoke the HUD height so that the hand appears between the pegs and cannon.  
    private void MoveCannonLayer()
    {
        // Move the transform to make sure the cannon is forward
        _cannonTransform = _shooter.cannonFrame.transform;
        _cannonOriginalParent = _cannonTransform.parent;
        _cannonOriginalZ = _cannonTransform.localPosition.z;

        _cannonTransform.parent = transform;
        // Assigning parent keeps the world position, so only local depth moves to this object's
        // plane. The guide rect shift below must be undone exactly once by RestoreCannonLayer.
        _cannonTransform.localPosition = new Vector3(_cannonTransform.localPosition.x, _cannonTransform.localPosition.y, 0f);

        // Evoke the "HUD" layer for the guide rect
        _shooter.GetComponent<GuideRenderer>().guideRectZCoordinate += zOffset;
    }

    private void RestoreCannonLayer()
    {
        _cannonTransform.parent = _cannonOriginalParent;
        _cannonTransform.localPosition = new Vector3(_cannonTransform.localPosition.x, _cannonTransform.localPosition.y, _cannonOriginalZ);

        // Unevoke the "HUD" layer for the guide rect
        _shooter.GetComponent<GuideRenderer>().guideRectZCoordinate -= zOffset;
    }

    // Moving the pegs is more complicated, for now, since the bricks need moving as well.
    private void MovePegs(float z)
    {
        _pegs = Managers.pegManager.redPegsAndBricks;
        int numPegs = _pegs.Count;

        for (int i = 0; i < numPegs; i++)
        {
            Transform pegTransform = _pegs[i].transform;
            Vector3 pegPos = pegTransform.position;
            pegPos.z += z;
            pegTransform.position = pegPos;
        }
    }
    #endregion

    #region Tap Tween
    private void StartTapTween()
    {
        // Set the proper hand texture
        hand1.SetActive(true);
        hand2.SetActive(false);

        // The ball is reset to the fire point at the start of every cycle.
        _currentBallPos.y = _startY;
        _ballTransform.position = _currentBallPos;

        // Run the shrinking animation by tweening the applied value to localScale
        Hashtable tweenParams = new Hashtable();
        tweenParams["from"] = 1.5f;
        tweenParams["to"] = 1f;
        tweenParams["time"] = tapTime;
        tweenParams["onupdate"] = "OnTapTweenUpdate";
        tweenParams["onupdatetarget"] = gameObject;
        tweenParams["oncomplete"] = "OnTapTweenComplete";
        tweenParams["oncompletetarget"] = gameObject;
        iTween.ValueTo(gameObject, tweenParams);
    }

    private void OnTapTweenUpdate(float scale)
    {
        _currentHandScale.x = scale;
        _currentHandScale.y = scale;
        _hand1Transform.localScale = _currentHandScale;
    }

    private void OnTapTweenComplete()
    {
        StartFireTween();
    }
    #endregion

    #region Fire Tween
    private void StartFireTween()
    {
        // Set the proper hand texture and begin the ball tween / smoke effect
        hand1.SetActive(false);
        hand2.SetActive(true);
        // The smoke restarts on each fire cycle.
        smoke.Play();

        Hashtable tweenParams = new Hashtable();
        tweenParams["from"] = _startY;
        tweenParams["to"] = _endY;
        tweenParams["time"] = shootTime;
        tweenParams["onupdate"] = "OnFireTweenUpdate";
        tweenParams["onupdatetarget"] = gameObject;
        tweenParams["oncomplete"] = "OnFireTweenComplete";
        tweenParams["oncompletetarget"] = gameObject;
        iTween.ValueTo(gameObject, tweenParams);
    }

    private void OnFireTweenUpdate(float y)
    {
        _currentBallPos.y = y;
        _ballTransform.position = _currentBallPos;
    }

    private void OnFireTweenComplete()
    {
        StartTapTween();
    }
    #endregion

    // Clears the tutorial
    public void OnAdvance()
    {
        _shooter.firePoint.SetActive(true);
        _shooter.SetGuideHitObjectInvisible(false);

        RestoreCannonLayer();
        // 6f cancels zOffset (-6), so keep the two in step. Each undo here matches one step in
        // Start, so call OnAdvance once.
        MovePegs(6f);
    }
}

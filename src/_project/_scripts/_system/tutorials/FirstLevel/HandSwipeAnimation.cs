using UnityEngine;
using System.Collections;

// Animates a swipe hand appearing as a sprite moving back and forth, with transparency fading in and out between loops.
public class HandSwipeAnimation : MonoBehaviour
{
    public float swipeTime = 1f;

    // Side-to-side distance of the hand's sprite movement.
    public float speed;
    public float horizontalRange;

    // Optional additional time to wait at each swipe endpoint between swipes.
    public float pauseBetweenSwipes;

    // Wait an additional (optional) amount of time before looping, if the number of desired swipes have occurred and is greater than zero.
    public int swipesPerLoop;
    public float pauseBetweenLoops;

    public GameObject fxPrefab;
    public GameObject fxParent;

    // Swipe tracking, walker position storage
    int _swipesThisLoop;
    private float _theta;
    private Vector3 _handPosition;

    // Transparency fading in and out between loops
    private UITexture _handTexture;
    private Color _handColor;
    
    private void Start()
    {
        _handPosition = transform.position;
        // This places the hand at the left endpoint before the first swipe, so it doesn't jump
        // when the tween begins.
        OnXTweenUpdate(-1 * horizontalRange);

        _handTexture = GetComponent<UITexture>();

        if (fxPrefab != null)
        {
            // fxParent must be set whenever fxPrefab is.
            Transform parentTransform = fxParent.transform;
            GameObject fxGameObject = (GameObject)Instantiate(fxPrefab, parentTransform.position, parentTransform.rotation);
            fxGameObject.transform.parent = parentTransform;
        }
        
        StartXTween(true);
    }

    #region Tweens
    private void StartXTween(bool leftToRight)
    {
        Hashtable tweenParams = new Hashtable();
        tweenParams["from"] = (leftToRight ? -1 : 1) * horizontalRange;
        tweenParams["to"] = (leftToRight ? 1 : -1) * horizontalRange;
        tweenParams["time"] = swipeTime;
        tweenParams["onupdate"] = "OnXTweenUpdate";
        tweenParams["onupdatetarget"] = gameObject;
        tweenParams["oncomplete"] = leftToRight ? "OnRightTweenComplete" : "OnLeftTweenComplete";
        tweenParams["oncompletetarget"] = gameObject;
        tweenParams["easetype"] = iTween.EaseType.easeInOutSine;
        iTween.ValueTo(gameObject, tweenParams);
    }

    private void OnXTweenUpdate(float x)
    {
        // x is a world position, so the swipe spans -horizontalRange to +horizontalRange around
        // world x 0, not around the hand's start. y and z keep the values from Start.
        _handPosition.x = x;
        transform.position = _handPosition;
    }

    private void OnRightTweenComplete()
    {
        StartXTween(false);
    }

    private void OnLeftTweenComplete()
    {
        // One round trip, right then left, counts as one swipe.
        _swipesThisLoop++;

        // A swipesPerLoop of zero or less disables the loop pause. With 3, every third round trip
        // fades out, waits pauseBetweenLoops, then fades back in.
        if (swipesPerLoop > 0 && _swipesThisLoop >= swipesPerLoop)
        {
            _swipesThisLoop = 0;
            StartCoroutine(BetweenLoopsPauseCoroutine());
        }
        else if (pauseBetweenSwipes > 0f)
        {
            StartCoroutine(BetweenSwipesPauseCoroutine());
        }
        else
        {
            StartXTween(true);
        }
    }
    #endregion

    #region Pauses
    private System.Collections.IEnumerator BetweenSwipesPauseCoroutine()
    {
        yield return new WaitForSeconds(pauseBetweenSwipes);
        StartXTween(true);
    }

    private System.Collections.IEnumerator BetweenLoopsPauseCoroutine()
    {
        // Fade out to start
        StartAlphaTween(false);

        // Wait for the pause
        yield return new WaitForSeconds(pauseBetweenLoops);

        // Fade back in and continue the x tween
        StartAlphaTween(true);

        // The 0.25 s fade-in runs alongside the first swipe of the next loop.
        StartXTween(true);
    }
    #endregion

    #region Alpha Tweens
    private void StartAlphaTween(bool fadeIn)
    {
        // The color is re-read each time, so only alpha changes and the texture's RGB is kept.
        _handColor = _handTexture.color;

        Hashtable tweenParams = new Hashtable();
        tweenParams["from"] = fadeIn ? 0 : 1;
        tweenParams["to"] = fadeIn ? 1 : 0;
        tweenParams["time"] = 0.25f;
        tweenParams["onupdate"] = "OnAlphaTweenUpdate";
        tweenParams["onupdatetarget"] = gameObject;
        tweenParams["oncompletetarget"] = gameObject;
        iTween.ValueTo(gameObject, tweenParams);
    }

    private void OnAlphaTweenUpdate(float alpha)
    {
        _handColor.a = alpha;
        _handTexture.color = _handColor;
    }
    #endregion
}

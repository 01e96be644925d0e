using UnityEngine;
using System.Collections;

// Animates a tapping hand: the first hand sprite shrinks from an enlarged scale,
// then the second hand sprite is shown for a pause before the tap repeats
public class HandTapAnimation : MonoBehaviour
{
    // The hand before the tap (scaled during the tween) and the hand shown after the tap
    public GameObject hand1;
    public GameObject hand2;

    public float tapTime;
    public float betweenTapsTime;

    // Cached transform and current scale of the first hand
    private Transform _hand1Transform;
    private Vector3 _currentHandScale;

    private void Start()
    {
        _hand1Transform = hand1.transform;
        // The z scale is kept from here, since only x and y are driven by the tween.
        _currentHandScale = _hand1Transform.localScale;

        StartTapTween();
    }

    #region Tweens
    private void StartTapTween()
    {
        // Set the proper hand texture
        hand1.SetActive(true);
        hand2.SetActive(false);

        // Run the shrinking animation by tweening the applied value to localScale
        Hashtable tweenParams = new Hashtable();
        // These are absolute scale values: the hand shrinks from 1.5 to 1 regardless of its
        // authored x/y scale.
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
        // One cycle lasts tapTime + betweenTapsTime and repeats without end.
        hand1.SetActive(false);
        hand2.SetActive(true);

        // Wait between taps, then start the next one
        StartCoroutine(WaitBetweenTapsCoroutine());
    }

    private System.Collections.IEnumerator WaitBetweenTapsCoroutine()
    {
        yield return new WaitForSeconds(betweenTapsTime);
        StartTapTween();
    }
    #endregion
}

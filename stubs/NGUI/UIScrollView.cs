// Stand-in for NGUI's UIScrollView: ResetPosition scrolls the content back to where it started.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
    private Vector3 _startPosition;

    private void Awake()
    {
        _startPosition = transform.localPosition;
    }

    public void ResetPosition()
    {
        transform.localPosition = _startPosition;
    }
}

// Stand-in for NGUI's TweenScale (a UITweener): while enabled, after its delay, it scales its object from `from` to `to`
// over `duration` seconds of Time.deltaTime; a Once tween then disables itself and runs its onFinished list, a Loop
// tween starts over and a PingPong tween goes back and forth.
using System.Collections.Generic;
using UnityEngine;

public class TweenScale : MonoBehaviour
{
    public enum Style { Once, Loop, PingPong }

    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;
    public float duration = 1f;
    public float delay;
    public Style style = Style.Once;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    private float _time;

    private void Update()
    {
        _time += Time.deltaTime;
        float elapsed = _time - delay;
        if (elapsed < 0f)
        {
            return;
        }
        float factor = duration > 0f ? elapsed / duration : 1f;
        if (style == Style.Once && factor >= 1f)
        {
            transform.localScale = to;
            enabled = false;
            EventDelegate.Execute(onFinished);
            return;
        }
        if (style == Style.Loop)
        {
            factor -= Mathf.Floor(factor);
        }
        else if (style == Style.PingPong)
        {
            factor %= 2f;
            if (factor > 1f)
            {
                factor = 2f - factor;
            }
        }
        transform.localScale = Vector3.Lerp(from, to, factor);
    }
}

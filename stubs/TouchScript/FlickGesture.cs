// Stand-in for TouchScript's FlickGesture: Recognized when a finger goes up within FlickTime seconds of touching the
// object after travelling at least MinDistance screen pixels.
using UnityEngine;

namespace TouchScript.Gestures
{
    public class FlickGesture : Gesture
    {
        private const float FlickTime = 0.5f;
        private const float MinDistance = 2f * GestureInput.MovementThreshold;

        protected override void TouchEnded(TouchPoint touch, bool cancelled)
        {
            if (ActiveTouches.Count == 1 && !cancelled
                && Time.realtimeSinceStartup - touch.StartTime <= FlickTime
                && (touch.Position - touch.StartPosition).magnitude >= MinDistance)
            {
                SetState(GestureState.Recognized);
            }
        }
    }
}

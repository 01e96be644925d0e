// Stand-in for TouchScript's ReleaseGesture: Recognized when the last finger that began on the object goes up.
namespace TouchScript.Gestures
{
    public class ReleaseGesture : Gesture
    {
        protected override void TouchEnded(TouchPoint touch, bool cancelled)
        {
            if (ActiveTouches.Count == 1 && !cancelled)
            {
                SetState(GestureState.Recognized);
            }
        }
    }
}

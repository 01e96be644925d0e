// Stand-in for TouchScript's TapGesture: Recognized when the last finger on the object goes up without having dragged
// further than GestureInput.MovementThreshold.
namespace TouchScript.Gestures
{
    public class TapGesture : Gesture
    {
        private bool _failed;

        protected override void TouchBegan(TouchPoint touch)
        {
            if (ActiveTouches.Count == 1)
            {
                _failed = false;
            }
        }

        protected override void TouchMoved(TouchPoint touch)
        {
            if (GestureInput.MovedBeyondThreshold(touch))
            {
                _failed = true;
            }
        }

        protected override void TouchEnded(TouchPoint touch, bool cancelled)
        {
            if (cancelled)
            {
                _failed = true;
            }
            if (ActiveTouches.Count == 1 && !_failed)
            {
                SetState(GestureState.Recognized);
            }
        }
    }
}

// Stand-in for TouchScript's PressGesture: Recognized as soon as the first finger touches the object.
namespace TouchScript.Gestures
{
    public class PressGesture : Gesture
    {
        protected override void TouchBegan(TouchPoint touch)
        {
            if (ActiveTouches.Count == 1)
            {
                SetState(GestureState.Recognized);
            }
        }
    }
}

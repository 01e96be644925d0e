// Stand-in for TouchScript's PanGesture: once a finger that began on the object has moved past
// GestureInput.MovementThreshold it raises Began, then Changed on every move (WorldDeltaPosition = the move in world
// units through Camera.main), and Ended when the last finger goes up (Cancelled if the touch was cancelled).
using UnityEngine;

namespace TouchScript.Gestures
{
    public class PanGesture : Gesture
    {
        private bool _panning;

        public Vector3 WorldDeltaPosition { get; private set; }

        protected override void TouchBegan(TouchPoint touch)
        {
            if (ActiveTouches.Count == 1)
            {
                _panning = false;
            }
        }

        protected override void TouchMoved(TouchPoint touch)
        {
            if (!_panning)
            {
                if (!GestureInput.MovedBeyondThreshold(touch))
                {
                    return;
                }
                _panning = true;
                WorldDeltaPosition = Vector3.zero;
                SetState(GestureState.Began);
                // The first change carries the whole drag so far.
                WorldDeltaPosition = GestureInput.ScreenToWorld(touch.Position) - GestureInput.ScreenToWorld(touch.StartPosition);
            }
            else
            {
                WorldDeltaPosition = GestureInput.ScreenToWorld(touch.Position) - GestureInput.ScreenToWorld(touch.PreviousPosition);
            }
            SetState(GestureState.Changed);
        }

        protected override void TouchEnded(TouchPoint touch, bool cancelled)
        {
            if (ActiveTouches.Count == 1 && _panning)
            {
                _panning = false;
                WorldDeltaPosition = Vector3.zero;
                SetState(cancelled ? GestureState.Cancelled : GestureState.Ended);
            }
        }
    }
}

// Stand-in for TouchScript's Gesture: base of the gestures. Keeps the touches it owns (those that began on its object)
// and raises StateChanged; GestureInput feeds it the touches. As in TouchScript, Recognized is the same state as Ended.
using System;
using System.Collections.Generic;
using TouchScript.Events;
using UnityEngine;

namespace TouchScript.Gestures
{
    public class Gesture : MonoBehaviour
    {
        public enum GestureState
        {
            Began,
            Changed,
            Ended,
            Cancelled,
            Recognized = Ended
        }

        public event EventHandler<GestureStateChangeEventArgs> StateChanged;

        private readonly List<TouchPoint> _activeTouches = new List<TouchPoint>();

        public IList<TouchPoint> ActiveTouches
        {
            get { return _activeTouches; }
        }

        protected void Awake()
        {
            GestureInput.Register(this);
        }

        protected void OnDestroy()
        {
            GestureInput.Unregister(this);
        }

        internal void BeginTouch(TouchPoint touch)
        {
            _activeTouches.Add(touch);
            TouchBegan(touch);
        }

        internal void MoveTouch(TouchPoint touch)
        {
            TouchMoved(touch);
        }

        // Called while the touch is still in ActiveTouches; ActiveTouches.Count == 1 means the last finger goes up.
        internal void EndTouch(TouchPoint touch, bool cancelled)
        {
            TouchEnded(touch, cancelled);
            _activeTouches.Remove(touch);
        }

        protected virtual void TouchBegan(TouchPoint touch)
        {
        }

        protected virtual void TouchMoved(TouchPoint touch)
        {
        }

        protected virtual void TouchEnded(TouchPoint touch, bool cancelled)
        {
        }

        protected void SetState(GestureState state)
        {
            if (!enabled || !gameObject.activeInHierarchy)
            {
                return;
            }
            EventHandler<GestureStateChangeEventArgs> handler = StateChanged;
            if (handler != null)
            {
                handler(this, new GestureStateChangeEventArgs(state));
            }
        }
    }
}

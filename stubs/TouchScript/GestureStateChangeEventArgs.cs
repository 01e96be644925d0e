// Stand-in for TouchScript's GestureStateChangeEventArgs: the state a gesture has just entered.
using System;
using TouchScript.Gestures;

namespace TouchScript.Events
{
    public class GestureStateChangeEventArgs : EventArgs
    {
        public GestureStateChangeEventArgs(Gesture.GestureState state)
        {
            State = state;
        }

        public Gesture.GestureState State { get; private set; }
    }
}

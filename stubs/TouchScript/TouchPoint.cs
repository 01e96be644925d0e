// Stand-in for TouchScript's TouchPoint: one finger on the screen, owned by the gestures of the object it began on.
// (Declared in TouchScript.Gestures, which every calling file imports.)
using UnityEngine;

namespace TouchScript.Gestures
{
    public class TouchPoint
    {
        public TouchPoint(Vector2 position, float startTime)
        {
            Position = position;
            PreviousPosition = position;
            StartPosition = position;
            StartTime = startTime;
        }

        // Screen position this frame and in the frame before.
        public Vector2 Position { get; internal set; }
        public Vector2 PreviousPosition { get; internal set; }

        internal Vector2 StartPosition { get; private set; }
        internal float StartTime { get; private set; }
    }
}

// Stand-in for UnityEngine.Input: the touches the host fed through EngineLoop.FeedTouch, one event per finger a frame;
// the first touch also drives mouse button 0 and mousePosition, as on a device.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly List<Touch> _queue = new List<Touch>();
        static readonly SortedDictionary<int, Touch> _fingers = new SortedDictionary<int, Touch>();
        static Touch[] _touches = new Touch[0];
        static Vector3 _mousePosition;
        static bool _mouseHeld, _mouseDown, _mouseUp;

        public static Touch[] touches { get { return (Touch[])_touches.Clone(); } }
        public static int touchCount { get { return _touches.Length; } }
        public static Touch GetTouch(int index) { return _touches[index]; }
        public static Vector3 mousePosition { get { return _mousePosition; } }
        public static bool GetMouseButton(int button) { return button == 0 && _mouseHeld; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && _mouseDown; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && _mouseUp; }

        internal static void Feed(int fingerId, TouchPhase phase, Vector2 position)
        {
            _queue.Add(new Touch { fingerId = fingerId, phase = phase, position = position, tapCount = 1 });
        }

        internal static void NextFrame()
        {
            foreach (Touch t in new List<Touch>(_fingers.Values))
                if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) _fingers.Remove(t.fingerId);
                else _fingers[t.fingerId] = new Touch { fingerId = t.fingerId, phase = TouchPhase.Stationary, position = t.position, tapCount = t.tapCount };
            var fed = new HashSet<int>();
            for (int i = 0; i < _queue.Count; i++)
            {
                Touch t = _queue[i];
                if (!fed.Add(t.fingerId)) continue;
                _queue.RemoveAt(i--);
                if (_fingers.TryGetValue(t.fingerId, out Touch last) && t.phase != TouchPhase.Began) t.deltaPosition = t.position - last.position;
                _fingers[t.fingerId] = t;
            }
            _touches = new List<Touch>(_fingers.Values).ToArray();
            _mouseDown = _touches.Length > 0 && _touches[0].phase == TouchPhase.Began;
            _mouseUp = _touches.Length > 0 && (_touches[0].phase == TouchPhase.Ended || _touches[0].phase == TouchPhase.Canceled);
            _mouseHeld = _touches.Length > 0 && !_mouseUp;
            if (_touches.Length > 0) _mousePosition = _touches[0].position;
        }

        internal static void Reset()
        {
            _queue.Clear();
            _fingers.Clear();
            _touches = new Touch[0];
            _mousePosition = Vector3.zero;
            _mouseHeld = _mouseDown = _mouseUp = false;
        }
    }
}

// Stand-in for UnityEngine.Input: the touches the host fed through EngineLoop.FeedTouch, one event per finger a frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly List<Touch> _queue = new List<Touch>();
        static readonly SortedDictionary<int, Touch> _fingers = new SortedDictionary<int, Touch>();
        static Touch[] _touches = new Touch[0];

        public static Touch[] touches { get { return (Touch[])_touches.Clone(); } }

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
                _fingers[t.fingerId] = t;
            }
            _touches = new List<Touch>(_fingers.Values).ToArray();
        }

        internal static void Reset()
        {
            _queue.Clear();
            _fingers.Clear();
            _touches = new Touch[0];
        }
    }
}

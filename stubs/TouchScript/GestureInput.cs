// Part of the TouchScript stand-in (no TouchScript type of this name): turns the touches in Input.touches into gesture
// input. Runs on EngineLoop.BeforeUpdate. A touch that begins over the collider of an object carrying enabled gestures
// (screen point -> Camera.main.ScreenToWorldPoint, x/y inside Collider.bounds; the smallest bounds z wins) is owned by
// that object's gestures until it ends.
using System.Collections.Generic;
using TouchScript.Gestures;
using UnityEngine;

namespace TouchScript
{
    internal static class GestureInput
    {
        // Screen pixels a touch must travel before it counts as a drag (pan starts, tap fails).
        internal const float MovementThreshold = 10f;

        private static readonly List<Gesture> _gestures = new List<Gesture>();
        private static readonly Dictionary<int, TouchPoint> _touches = new Dictionary<int, TouchPoint>();
        private static readonly Dictionary<int, List<Gesture>> _owners = new Dictionary<int, List<Gesture>>();

        internal static void Register(Gesture gesture)
        {
            if (!_gestures.Contains(gesture))
            {
                _gestures.Add(gesture);
            }
            // Once only, and again after EngineLoop.Reset dropped the handlers.
            EngineLoop.BeforeUpdate -= Update;
            EngineLoop.BeforeUpdate += Update;
        }

        internal static void Unregister(Gesture gesture)
        {
            _gestures.Remove(gesture);
        }

        internal static bool MovedBeyondThreshold(TouchPoint touch)
        {
            return (touch.Position - touch.StartPosition).magnitude > MovementThreshold;
        }

        internal static Vector3 ScreenToWorld(Vector2 screen)
        {
            Camera camera = Camera.main;
            return camera == null ? Vector3.zero : camera.ScreenToWorldPoint(new Vector3(screen.x, screen.y, 0f));
        }

        private static void Update()
        {
            _gestures.RemoveAll(g => g == null);
            foreach (Touch touch in Input.touches)
            {
                TouchPoint point;
                _touches.TryGetValue(touch.fingerId, out point);
                switch (touch.phase)
                {
                    case TouchPhase.Began:
                        if (point != null)
                        {
                            End(touch.fingerId, point, true);
                        }
                        Begin(touch.fingerId, touch.position);
                        break;
                    case TouchPhase.Moved:
                    case TouchPhase.Stationary:
                        if (point != null)
                        {
                            point.PreviousPosition = point.Position;
                            point.Position = touch.position;
                            if (touch.phase == TouchPhase.Moved)
                            {
                                foreach (Gesture gesture in _owners[touch.fingerId].ToArray())
                                {
                                    if (gesture != null)
                                    {
                                        gesture.MoveTouch(point);
                                    }
                                }
                            }
                        }
                        break;
                    case TouchPhase.Ended:
                    case TouchPhase.Canceled:
                        if (point != null)
                        {
                            point.PreviousPosition = point.Position;
                            point.Position = touch.position;
                            End(touch.fingerId, point, touch.phase == TouchPhase.Canceled);
                        }
                        break;
                }
            }
        }

        private static void Begin(int fingerId, Vector2 position)
        {
            TouchPoint point = new TouchPoint(position, Time.realtimeSinceStartup);
            List<Gesture> owners = HitTest(position);
            _touches[fingerId] = point;
            _owners[fingerId] = owners;
            foreach (Gesture gesture in owners.ToArray())
            {
                if (gesture != null)
                {
                    gesture.BeginTouch(point);
                }
            }
        }

        private static void End(int fingerId, TouchPoint point, bool cancelled)
        {
            List<Gesture> owners = _owners[fingerId];
            _touches.Remove(fingerId);
            _owners.Remove(fingerId);
            foreach (Gesture gesture in owners)
            {
                if (gesture != null)
                {
                    gesture.EndTouch(point, cancelled);
                }
            }
        }

        private static bool IsLive(Gesture gesture)
        {
            return gesture != null && gesture.enabled && gesture.gameObject.activeInHierarchy;
        }

        private static List<Gesture> HitTest(Vector2 screen)
        {
            List<Gesture> owners = new List<Gesture>();
            if (Camera.main == null)
            {
                return owners;
            }
            Vector3 world = ScreenToWorld(screen);
            GameObject hit = null;
            float hitZ = float.MaxValue;
            foreach (Gesture gesture in _gestures)
            {
                if (!IsLive(gesture))
                {
                    continue;
                }
                Collider collider = gesture.GetComponent<Collider>();
                if (collider == null || !collider.enabled)
                {
                    continue;
                }
                Bounds bounds = collider.bounds;
                if (world.x < bounds.min.x || world.x > bounds.max.x || world.y < bounds.min.y || world.y > bounds.max.y)
                {
                    continue;
                }
                if (bounds.center.z < hitZ)
                {
                    hit = gesture.gameObject;
                    hitZ = bounds.center.z;
                }
            }
            if (hit != null)
            {
                foreach (Gesture gesture in _gestures)
                {
                    if (IsLive(gesture) && gesture.gameObject == hit)
                    {
                        owners.Add(gesture);
                    }
                }
            }
            return owners;
        }
    }
}

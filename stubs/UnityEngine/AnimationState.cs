// Stand-in for UnityEngine.AnimationState: one clip's play state inside an Animation (length, speed, enabled, time).
namespace UnityEngine
{
    [System.Serializable]
    public class AnimationState
    {
        private float _startTime;

        private AnimationState() { }

        internal AnimationState(string name, AnimationClip clip)
        {
            this.name = name;
            this.clip = clip;
            speed = 1f;
        }

        public string name { get; private set; }
        public AnimationClip clip { get; private set; }
        public float length { get { return clip != null ? clip.length : 0f; } }
        public float speed { get; set; }
        public int layer { get; set; }
        public bool enabled { get; private set; }

        // Seconds played since Play, scaled by speed.
        public float time { get { return enabled ? (Time.time - _startTime) * speed : 0f; } }

        internal void Start()
        {
            enabled = true;
            _startTime = Time.time;
        }

        internal void Stop() { enabled = false; }

        internal bool IsRunning()
        {
            if (!enabled) return false;
            if (clip != null && (clip.wrapMode == WrapMode.Loop || clip.wrapMode == WrapMode.PingPong || clip.wrapMode == WrapMode.ClampForever)) return true;
            return time < length;
        }
    }
}

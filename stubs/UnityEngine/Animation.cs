// Stand-in for UnityEngine.Animation: holds named clips as AnimationStates; Play(name) starts one at Time.time and
// it counts as playing until its length (over its speed) has passed, or forever for a looping clip. Nothing is animated.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animation : Behaviour
    {
        private List<AnimationState> _states = new List<AnimationState>(); // a list so that Instantiate copies it

        public bool playAutomatically { get; set; } = true;

        public AnimationState this[string name]
        {
            get
            {
                foreach (AnimationState state in _states)
                    if (state.name == name) return state;
                return null;
            }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            AnimationState old = this[newName];
            if (old != null) _states.Remove(old);
            _states.Add(new AnimationState(newName, clip));
        }

        public bool Play(string animation, PlayMode mode)
        {
            AnimationState state = this[animation];
            if (state == null) return false;
            foreach (AnimationState other in _states)
            {
                if (other != state && (mode == PlayMode.StopAll || other.layer == state.layer)) other.Stop();
            }
            state.Start();
            return true;
        }

        public bool IsPlaying(string name)
        {
            AnimationState state = this[name];
            return state != null && state.IsRunning();
        }
    }
}

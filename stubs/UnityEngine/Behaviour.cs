// Stand-in for UnityEngine.Behaviour: a component that can be enabled; a MonoBehaviour gets OnEnable/OnDisable on change.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour b) EngineLoop.EnabledChanged(b);
            }
        }
    }
}

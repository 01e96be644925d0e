// Stand-in for UnityEngine.MonoBehaviour: a game script; EngineLoop sends its messages (Awake, Start, Update, ...) by name,
// runs its coroutines and its Invoke calls.
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken, _onEnabled, _started;   // Awake sent; OnEnable sent (and no OnDisable since); Start sent

        public Coroutine StartCoroutine(IEnumerator routine) { return EngineLoop.StartCoroutine(this, routine, null); }

        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            return EngineLoop.StartCoroutine(this, EngineLoop.Call(this, methodName, value) as IEnumerator, methodName);
        }

        public void StopCoroutine(string methodName) { EngineLoop.StopCoroutines(this, c => c._methodName == methodName); }
        public void StopCoroutine(IEnumerator routine) { EngineLoop.StopCoroutines(this, c => c._routine == routine); }
        public void StopAllCoroutines() { EngineLoop.StopCoroutines(this, c => true); }

        // Invokes go on while the object is inactive or the script disabled, as in Unity.
        public void Invoke(string methodName, float time) { EngineLoop.Invoke(this, methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { EngineLoop.Invoke(this, methodName, time, repeatRate); }
        public void CancelInvoke() { EngineLoop._invokes.ForEach(i => { if (ReferenceEquals(i.Owner, this)) i.Cancelled = true; }); }
        public void CancelInvoke(string methodName) { EngineLoop._invokes.ForEach(i => { if (ReferenceEquals(i.Owner, this) && i.Method == methodName) i.Cancelled = true; }); }
        public bool IsInvoking(string methodName) { return EngineLoop._invokes.Exists(i => ReferenceEquals(i.Owner, this) && i.Method == methodName && !i.Cancelled); }
    }
}

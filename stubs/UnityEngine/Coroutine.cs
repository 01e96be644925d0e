// Stand-in for UnityEngine.Coroutine: a running coroutine of a MonoBehaviour (see EngineLoop); yielding it waits until it ends.
using System.Collections;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour _owner;
        internal IEnumerator _routine;
        internal string _methodName;
        internal bool _done;
        internal object _wait;       // what the routine last yielded
        internal double _resumeAt;   // game time a WaitForSeconds ends
        internal int _frame;         // frame of the last yield

        internal Coroutine() { }

        internal override bool keepWaiting { get { return !_done; } }
    }
}

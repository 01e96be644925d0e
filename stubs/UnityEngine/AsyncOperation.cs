// Stand-in for UnityEngine.AsyncOperation: a scene load started by Application.LoadLevel(Additive)Async; done when the
// load has happened at the end of the frame; a coroutine yielding it waits until then.
namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }

        internal override bool keepWaiting { get { return !isDone; } }
    }
}

// Stand-in for UnityEngine.YieldInstruction: base of what a coroutine can wait on. A subclass that overrides keepWaiting
// (Coroutine, AsyncOperation, WWW) holds the coroutine while it returns true; EngineLoop polls it once a frame after Update.
namespace UnityEngine
{
    public class YieldInstruction
    {
        internal virtual bool keepWaiting { get { return false; } }
    }
}

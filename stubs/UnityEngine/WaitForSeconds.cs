// Stand-in for UnityEngine.WaitForSeconds: a coroutine waits this many seconds of game time (scaled by Time.timeScale).
namespace UnityEngine
{
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }
}

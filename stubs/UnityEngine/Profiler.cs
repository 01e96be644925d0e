// Stand-in for UnityEngine.Profiler: no profiler here; usedHeapSize reports the managed heap in bytes.
using System;

namespace UnityEngine
{
    public static class Profiler
    {
        public static uint usedHeapSize
        {
            get { long bytes = GC.GetTotalMemory(false); return bytes > uint.MaxValue ? uint.MaxValue : (uint)bytes; }
        }
    }
}

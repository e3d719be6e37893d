/*
 * Memory budget for event data: the number of events one event section holds, the upper size in
 * bytes that event data may take, and the bytes the process uses now.
 */
using System;

namespace Compute
{
    public static class MemoryManage
    {
        private const int Capacity = 10000;
        private const long UpperSize = 1024L * 1024 * 1024;

        public static int GetCapacity()
        {
            return Capacity;
        }

        public static long GetUpperSize()
        {
            return UpperSize;
        }

        public static long GetUseSize()
        {
            return GC.GetTotalMemory(false);
        }
    }
}

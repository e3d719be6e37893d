/*
 * Memory budget for event data: the number of events one event section holds, the upper size in
 * bytes that event data may take, and the bytes the process uses now.
 */
using System;

namespace Compute
{
    /// <summary>
    /// Memory figures for event data.
    /// </summary>
    public static class MemoryManage
    {
        #region "private variable"

        private const int Capacity = 10000;
        private const long UpperSize = 1024L * 1024 * 1024;

        #endregion

        #region "member function"

        /// <summary>
        /// Number of events one event section holds.
        /// </summary>
        public static int GetCapacity()
        {
            return Capacity;
        }

        /// <summary>
        /// Upper size in bytes that event data may take.
        /// </summary>
        public static long GetUpperSize()
        {
            return UpperSize;
        }

        /// <summary>
        /// Bytes the process uses now.
        /// </summary>
        public static long GetUseSize()
        {
            return GC.GetTotalMemory(false);
        }

        #endregion
    }
}

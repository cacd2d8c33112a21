/*
 * Holds the construction side of the partial MotionDataCollector monitor: a private constructor
 * keeps other classes from creating instances, and a static constructor assigns the logger.
 */
using BRARAVEL.Api.Common.Logger;
using BRARAVEL.Api.Common.Monitor;

using System.Runtime.CompilerServices;

namespace BRARAVEL.Motion.Control
{
    public partial class MotionDataCollector : BaseMonitor
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private MotionDataCollector()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MotionDataCollector Instance()
        {
            return null;
        }

        /// <summary>
        /// The runtime calls this once, before the type's first use, so logger is set before any
        /// member of the class runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static MotionDataCollector()
        {
            logger = LogFactory.Get("");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Collect(object state)
        {
        }
    }
}

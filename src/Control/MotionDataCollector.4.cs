/*
 * Declares a collector deriving from BaseMonitor whose static constructor fetches a named logger
 * once, before the type is first used.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using BRARAVEL.Api.Common.Logger;
using BRARAVEL.Api.Common.Monitor;

namespace BRARAVEL.Motion.Control
{
    public partial class MotionDataCollector : BaseMonitor
    {

        /// <summary>
        /// No access modifier makes this constructor private, so only code inside the class can
        /// create instances.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        MotionDataCollector()
        {

        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MotionDataCollector Instance()
        {
            return null;
        }

        /// <summary>
        /// Runs once per type before any member is first used, so Log is assigned before any code
        /// that writes to it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static MotionDataCollector()
        {
            Log = LogFactory.Get("LOGGER_NAME");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Collect(object d)
        {

        }
    }
}

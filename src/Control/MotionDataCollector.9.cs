/*
 * Sets up the collector's logger once for the whole type and keeps its constructor private, so no
 * outside code can create instances.
 */
using BRARAVEL.Api.Common.Logger;
using BRARAVEL.Api.Common.Monitor;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

namespace BRARAVEL.Motion.Control
{
    public partial class MotionDataCollector : BaseMonitor
    {

        #region 单例化
        [MethodImpl(MethodImplOptions.NoInlining)]
        private MotionDataCollector() { }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MotionDataCollector Instance() => null;
        #endregion
        [MethodImpl(MethodImplOptions.NoInlining)]
        static MotionDataCollector()
        {
            // Runs before the type is first used, so Log is ready for every member.
            Log = LogFactory.Get("MotionDataCollector");
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSyncData(object d) { }

    }
}

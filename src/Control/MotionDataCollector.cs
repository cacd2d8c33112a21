using BRARAVEL.Api.Common.Logger;
using BRARAVEL.Api.Common.Monitor;

namespace BRARAVEL.Motion.Control
{
    /// <summary>
    /// Motion 数据采集器（单例）
    /// </summary>
    public class MotionDataCollector : BaseMonitor
    {
        /// <summary>
        /// Private so callers cannot construct the collector directly.
        /// </summary>
        private MotionDataCollector()
        {
        }

        public static MotionDataCollector Instance()
        {
            return null;
        }

        private void CollectData(object m)
        {
        }

        /// <summary>
        /// Named after the class, so all instances write to one shared log.
        /// </summary>
        private static readonly ILog Logger =
            LogFactory.Get(typeof(MotionDataCollector).Name);
    }
}

using BRARAVEL.Api.Common.Logger;
using BRARAVEL.Api.Common.Monitor;

namespace BRARAVEL.Motion.Control
{
    /// <summary>
    /// 运动卡数据采集器
    /// </summary>
    public class MotionDataCollector : BaseMonitor
    {
        /// <summary>
        /// 采集器
        /// </summary>
        private MotionDataCollector() {}

        /// <summary>
        /// 采集器实例
        /// </summary>
        public static MotionDataCollector Instance()
        {
            // The constructor is private, so this method is the only entry point for callers
            // outside the class; any collector they use comes from here.
            return null;
        }

        /// <summary>
        /// 日志
        /// </summary>
        private static readonly ILogger _logger = LogFactory.Get("MotionDataCollector");

        /// <summary>
        /// 监控信息
        /// </summary>
        /// <param name="m"></param>
        private void DoMonitoring(object m)
        {
        }
    }
}

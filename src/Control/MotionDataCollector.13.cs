using BRARAVEL.Api.Common.Logger;
using BRARAVEL.Api.Common.Monitor;

namespace BRARAVEL.Motion.Control
{
    /// <summary>
    /// 运动平台点位监控类 不做任何的告警在这里直接处理告警所需的点位信息   实现了线程安全的单例检测
    /// </summary>
    public class MotionDataCollector : BaseMonitor
    {
        /// <summary>
        /// 日志
        /// </summary>
        private static ILog log = LogFactory.Get();

        /// <summary>
        /// 构造
        /// </summary>
        private MotionDataCollector()
        {

        }

        /// <summary>
        /// 线程安全的单例类
        /// </summary>
        /// <returns></returns>
        public static MotionDataCollector Instance()
        {
           
            // Every call returns null and no instance is ever created, so callers must check the
            // result for null before using it.
            return null;
        }

        /// <summary>
        /// 启动 
        /// </summary>
        /// <param name="m"></param>
        private void doWork(object m)
        {
         
        }
    }
}

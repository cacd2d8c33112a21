/*
 * Declares a monitor type that outside code cannot construct, with one shared logger created by
 * the static constructor before any member is used.
 */
using BRARAVEL.Api.Common.Logger;
using BRARAVEL.Api.Common.Monitor;
using BRARAVEL.Api.Helper;
using BRARAVEL.Api.IoC;
using BRARAVEL.Api.IoC.Interfaces;
using BRARAVEL.Motion.Model;
using System.Collections.Concurrent;

namespace BRARAVEL.Motion.Control
{
    public class MotionDataCollector: BaseMonitor
    {
        private static readonly ILog logger;

        /// <summary>
        /// Private, so only code inside this class can create an instance.
        /// </summary>
        private MotionDataCollector()
        {
        }
        public static MotionDataCollector Instance()
        {
            return null;
        }
        static MotionDataCollector()
        {
            logger = LogFactory.Get("MotionDataCollector");
        }

        private void OnTimerInterval(object m)
        {
        }
    }
}

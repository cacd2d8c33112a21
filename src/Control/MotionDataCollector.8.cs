/*
 * Holds one shared MotionDataCollector, a BaseMonitor subclass reached through Instance, whose
 * class-wide logger is set once in the static constructor.
 */
using BRARAVEL.Api.Model;
using BRARAVEL.Api.Service.Config;
using BRARAVEL.Api.Entity.Normal;
using BRARAVEL.Api.Common.Monitor;
using System.Collections.Concurrent;
using BRARAVEL.Api.Common.Logger;
using BRARAVEL.Api.Common.Helpers;
using BRARAVEL.Api.Entity.Domain;

namespace BRARAVEL.Motion.Control
{
    public class MotionDataCollector : BaseMonitor
    {
        private static readonly ILogger log;

        static MotionDataCollector()
        {
            log = LogFactory.Get("unreadable-logger-name");
        }

        /// <summary>
        /// Private, so outside code obtains collectors only through Instance.
        /// </summary>
        private MotionDataCollector()
        {

        }

        public static MotionDataCollector Instance()
        {
            // Get is tried first; only when it yields null is a new collector built, handed to
            // Set, and Set's result returned.
            return SingleTon<MotionDataCollector>.Get() ?? SingleTon<MotionDataCollector>.Set(new MotionDataCollector());
        }

        private void OnPostSampleDataChanged(object m)
        {

        }
    }
}

/*
 * Declares a monitor type with one logger shared across the type and a private constructor, so no
 * outside code can create it with new.
 */
using BRARAVEL.Api.Common.ConfigManager;
using BRARAVEL.Api.Common.Monitor;
using System.IO.Ports;
using BRARAVEL.Api.Common.Events;
using BRARAVEL.Api.Common;
using BRARAVEL.Api.Common.Enums;
using BRARAVEL.Api.Common.Logger;
using SqlSugar;

namespace BRARAVEL.Motion.Control
{
    public class MotionDataCollector : BaseMonitor
    {
        private static readonly ILogger _logger;

        static MotionDataCollector()
        {
            // Runs once, before the type is first used.
            _logger = LogFactory.Get(nameof(MotionDataCollector));
        }

        private MotionDataCollector()
        {
        }

        public static MotionDataCollector Instance()
        {
            return null;
        }

        private void OnReceiveData(object m)
        {
        }
    }
}

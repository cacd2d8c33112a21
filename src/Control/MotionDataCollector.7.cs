using BRARAVEL.Api.Common.Monitor;

namespace BRARAVEL.Motion.Control
{
    public class MotionDataCollector : BaseMonitor
    {
        private static readonly object _instanceLock = new object();

        private static MotionDataCollector _instance;

        /// <summary>
        /// Private so that callers can only get an instance through Instance().
        /// </summary>
        private MotionDataCollector()
        {
        }

        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test stops two threads that both saw null from each creating an instance.
        /// </summary>
        public static MotionDataCollector Instance()
        {
            if (_instance == null)
            {
                lock (_instanceLock)
                {
                    if (_instance == null)
                    {
                        _instance = new MotionDataCollector();
                    }
                }
            }
            return _instance;
        }

        /// <summary>
        /// Runs once, before the type is first used, to set _logger.
        /// </summary>
        static MotionDataCollector()
        {
            _logger = BRARAVEL.Api.Common.Logger.LogFactory.Get(nameof(MotionDataCollector));
        }

        private void OnDataChanged(object m)
        {
        }
    }
}

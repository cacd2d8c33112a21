/*
 * Keeps the motion driver's cached axis, digital IO and analog readings fresh through one shared
 * collector. Callers get it from Instance and call Start, which hands CollectData and the
 * configured interval to the base monitor.
 */
using System;
using BRARAVEL.Api.Common.Config;
using BRARAVEL.Api.Common.Logger;
using BRARAVEL.Api.Common.Monitor;
using BRARAVEL.Api.Motion.Driver;

namespace BRARAVEL.Motion.Control
{
    /// <summary>
    /// Motion 数据采集器（单例）
    /// </summary>
    public class MotionDataCollector : BaseMonitor
    {
        private static readonly object _instanceLock = new object();

        private static MotionDataCollector _instance;

        private MotionDataCollector()
        {
        }

        public static MotionDataCollector Instance()
        {
            if (_instance == null)
            {
                lock (_instanceLock)
                {
                    // The check is repeated inside the lock so that two threads which both saw
                    // null still create only one collector.
                    if (_instance == null)
                    {
                        _instance = new MotionDataCollector();
                    }
                }
            }
            return _instance;
        }

        /// <summary>
        /// Collects every MOTION_GENERAL_CHECK_CREQUENCY_S ms, until Stop.
        /// </summary>
        public void Start()
        {
            Start(CollectData, ConfigDefList.MOTION_GENERAL_CHECK_CREQUENCY_S);
        }

        /// <summary>
        /// The current parser caches every axis, IO and analog channel from its card.
        /// </summary>
        private void CollectData(object m)
        {
            try
            {
                // The parser is fetched on every pass, so each pass uses whatever parser the
                // factory returns at that moment.
                var parser = MotionDriverFactory.GetDriverParser();
                parser.CacheAxisAll();
                parser.CacheDioAll();
                parser.CacheADAll();
            }
            catch (Exception ex)
            {
                // A failure in any cache call skips the remaining calls for that pass, and only
                // the exception message is logged.
                Logger.Error("collect failed: " + ex.Message);
            }
        }

        private static readonly ILogger Logger =
            LogFactory.Get(typeof(MotionDataCollector).Name);
    }
}

/*
 * Declares a BaseMonitor subclass whose only state is a shared logger, set once in the static
 * constructor; the private constructor stops outside code from creating instances.
 */
using System.Collections.Concurrent;
using System.Timers;
using BRARAVEL.Api.Common.Dao.SqlSugarDao.Core;
using BRARAVEL.Api.Common.Logger;
using BRARAVEL.Api.Common.Model.Alarm;
using BRARAVEL.Api.Common.Monitor;
using BRARAVEL.Api.Common.Utils;
using BRARAVEL.Api.Entity.DataStorages;
using BRARAVEL.Api.Entity.DataStorages.DataDictionary;
using BRARAVEL.Api.Motion.Control;
using BRARAVEL.Api.SystemParm.DBdataCache;
using BRARAVEL.Api.SystemParm.DBdataCache.CacheTypeImpl;
using BRARAVEL.Motion.Dao;

namespace BRARAVEL.Motion.Control
{
    /// <summary>
    /// #电机数据采集类
    /// </summary>
    public class MotionDataCollector : BaseMonitor
    {
        /// <summary>
        /// Shared by every instance and assigned only in the static constructor, so it is set
        /// before any member runs.
        /// </summary>
        private static readonly ILogger log;

        static MotionDataCollector()
        {
            log = LogFactory.Get("LOGGER_NAME");
        }

        /// <summary>
        /// Private, so only code inside this class can construct one.
        /// </summary>
        private MotionDataCollector()
        {
        }
        /// <summary>
        /// #单例获取
        /// </summary>
        /// <returns></returns>
        public static MotionDataCollector Instance()
        {
            return null;
        }

        private void UpdateSystemMonitorInfo(object m)
        {
        }
    }
}

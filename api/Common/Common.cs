using System.Threading;
using SqlSugar;

namespace BRARAVEL.Api.Common.Util
{
    public static class ListExtensions
    {
        public static bool IsNullOrEmpty<T>(this List<T> list) => list == null || list.Count == 0;

        public static bool IsEmpty<T>(this List<T> list) => list.IsNullOrEmpty();
    }
}

namespace BRARAVEL.Api.Common.Config
{
    /// <summary>
    /// The platform's settings; the host may assign them before loading the modules.
    /// </summary>
    public static class ConfigDefList
    {
        /// <summary>Fast check interval in ms, also the data collector's.</summary>
        public static int MOTION_GENERAL_CHECK_CREQUENCY_S = 100;

        /// <summary>Low check interval in ms.</summary>
        public static int MOTION_GENERAL_CHECK_CREQUENCY_L = 1000;

        /// <summary>Class name of the card driver.</summary>
        public static string MOTION_CARD_DRIVER = "VirtualCard";

        /// <summary>Class name of the card driver's parser.</summary>
        public static string MOTION_CARD_PARSER = "IMC30GParser";

        public static string DB_CONNECTION = "Data Source=motion.db";
    }
}

namespace BRARAVEL.Api.Common.DB
{
    public interface IModelConverter<M, T>
    {
        T ConvertMT(M m);

        M ConvertTM(T t);
    }

    public static class SqlSugarHelper
    {
        public static SqlSugarClient getDb() => new SqlSugarClient(Config.ConfigDefList.DB_CONNECTION);
    }
}

namespace BRARAVEL.Api.Common.DB.Entity
{
    public class BaseEntity
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }
    }

    public class ConfigEntity : BaseEntity
    {
        public string Type { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        [SugarColumn(IsNullable = true)]
        public string Desc { get; set; }

        [SugarColumn(IsNullable = true)]
        public string Catalog { get; set; }

        public short DevNo { get; set; }
    }
}

namespace BRARAVEL.Api.Common.Tasks
{
    /// <summary>
    /// Whoever cancels a task sets Cancelled; the task's waits read it.
    /// </summary>
    public class TaskToken
    {
        public bool Cancelled { get; set; }
    }

    public class TaskTokenManager
    {
        public static TaskTokenManager Instance { get; } = new();
    }
}

namespace BRARAVEL.Api.Common.Monitor
{
    /// <summary>
    /// Runs one timer that calls a callback every given number of ms, until Stop.
    /// </summary>
    public abstract class BaseMonitor
    {
        private Timer timer;

        protected void Start(TimerCallback callback, int interval)
        {
            lock (this)
            {
                timer?.Dispose();
                timer = new Timer(callback, null, 0, interval);
            }
        }

        public void Stop()
        {
            lock (this)
            {
                timer?.Dispose();
                timer = null;
            }
        }
    }
}

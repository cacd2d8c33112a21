/*
 * Hands out named loggers that each write one timestamped line per call to stderr; callers depend
 * only on ILogger.
 */
namespace BRARAVEL.Api.Common.Logger;

public interface ILogger
{
    void Info(string message);

    void Warn(string message);

    void Error(string message);
}

/// <summary>
/// Loggers that write one line a call (time, level, name, message) to stderr.
/// </summary>
public static class LogFactory
{
    public static ILogger Get(string name) => new ConsoleLogger(name);

    /// <summary>
    /// Names the logger after the type's simple name, so same-named classes in different namespaces
    /// share a name.
    /// </summary>
    public static ILogger Get<T>() => Get(typeof(T).Name);

    private class ConsoleLogger : ILogger
    {
        private readonly string name;

        public ConsoleLogger(string name) => this.name = name;

        public void Info(string message) => Write("INFO", message);

        public void Warn(string message) => Write("WARN", message);

        public void Error(string message) => Write("ERROR", message);

        /// <summary>
        /// Every level goes through this one method, with no filtering by level.
        /// </summary>
        private void Write(string level, string message) =>
            Console.Error.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {name} {message}");
    }
}

// TEMPORARY scratch logger for investigation (helper C) - to be removed.
using Microsoft.Extensions.Logging;
namespace LORRIVEX.EcoLockConfigurator.Tests;
public sealed class ZzScratchLogProvider : ILoggerProvider
{
    public ILogger CreateLogger(string name) => new L(name);
    public void Dispose() { }
    private sealed class L(string name) : ILogger
    {
        public IDisposable? BeginScope<T>(T s) where T : notnull => null;
        public bool IsEnabled(LogLevel l) => true;
        public void Log<T>(LogLevel l, EventId id, T s, Exception? e, Func<T, Exception?, string> f)
        { lock (typeof(ZzScratchLogProvider)) File.AppendAllText("/tmp/lockc/log.txt", $"{DateTime.Now:HH:mm:ss.fff} {name.Split('.').Last()} {f(s, e)} {e?.GetType().Name} {e?.Message}\n"); }
    }
}

using System;
using Microsoft.Extensions.Logging;

namespace PELDEBEX.ServerCluster.Common
{
    /// <summary>
    /// Creates the loggers of the module; they write to the console.
    /// </summary>
    public static class AppLogger
    {
        private static readonly ILoggerFactory _factory = LoggerFactory.Create(builder => builder.AddSimpleConsole());

        public static ILogger CreateLogger(Type type)
        {
            return _factory.CreateLogger(type);
        }
    }
}

/*
 * Times a using block. The stopwatch starts when the object is built, and Dispose logs the label
 * and the elapsed milliseconds at information level.
 */
using System;
using System.Diagnostics;
using Microsoft.Extensions.Logging;

namespace PELDEBEX.ServerCluster.Common
{
    /// <summary>
    /// Logs how long its using block took, under the given label.
    /// </summary>
    public sealed class MeasureExecutionTime : IDisposable
    {
        private static readonly ILogger _logger = AppLogger.CreateLogger(typeof(MeasureExecutionTime));

        private readonly string _label;
        /// <summary>
        /// The stopwatch is never stopped, so a second Dispose would log again with a longer time.
        /// </summary>
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

        public MeasureExecutionTime(string label)
        {
            _label = label;
        }

        public void Dispose()
        {
            _logger.LogInformation("{Label} took {Milliseconds} ms", _label, _stopwatch.ElapsedMilliseconds);
        }
    }
}

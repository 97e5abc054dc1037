// Stand-in for the maker's QuareFen.FaultHandling library: the retry calls that src/ makes,
// handed on to Polly.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Polly;

namespace QuareFen.FaultHandling
{
    /// <summary>
    /// Runs an action again after each delay while it fails; when the delays run out, the last
    /// exception is thrown.
    /// </summary>
    public static class Policy
    {
        /// <summary>
        /// Retries while the action throws IOException, and returns the action's result.
        /// </summary>
        public static T Retry<T>(Func<CancellationToken, T> action, IEnumerable<TimeSpan> delays, CancellationToken cancellationToken)
        {
            return Polly.Policy.Handle<IOException>().WaitAndRetry(delays).Execute(action, cancellationToken);
        }

        /// <summary>
        /// Retries only the exceptions that the filter accepts.
        /// </summary>
        [Obsolete("Filters the exceptions through a delegate.")]
        public static void Retry(Action<CancellationToken> action, IEnumerable<TimeSpan> delays, Func<Exception, bool> exceptionFilter, CancellationToken cancellationToken)
        {
            Polly.Policy.Handle(exceptionFilter).WaitAndRetry(delays).Execute(action, cancellationToken);
        }
    }
}

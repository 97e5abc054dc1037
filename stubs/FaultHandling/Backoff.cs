// Stand-in for the maker's QuareFen.FaultHandling library: the retry delays that src/ asks for,
// handed on to Polly.Contrib.WaitAndRetry.
using System;
using System.Collections.Generic;

namespace QuareFen.FaultHandling
{
    /// <summary>
    /// Delays between retries.
    /// </summary>
    public static class Backoff
    {
        /// <summary>
        /// retryCount jittered delays between minDelay and maxDelay.
        /// </summary>
        public static IEnumerable<TimeSpan> AwsDecorrelatedJitterBackoff(TimeSpan minDelay, TimeSpan maxDelay, int retryCount)
        {
            return Polly.Contrib.WaitAndRetry.Backoff.AwsDecorrelatedJitterBackoff(minDelay, maxDelay, retryCount);
        }
    }
}

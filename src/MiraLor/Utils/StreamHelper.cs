/*
 * Opens or replaces files that other handles may still hold, retrying through Policy.Retry with a
 * delay sequence from CreateBackoff. The three public opening methods differ only in access and
 * sharing. All of them use OpenOrCreate, so a missing file is created rather than reported. Every
 * retry count defaults to 50.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using MobiRetry = QuareFen.FaultHandling;

namespace MiraLor.Utils
{
    public static class StreamHelper
    {
        /// <summary>
        /// FileShare.None makes this handle exclusive, so any other open of the file fails with
        /// IOException until this stream is disposed; the retries here wait out such handles held
        /// elsewhere.
        /// </summary>
        public static Stream WaitForReadWriteStream(string filePath, int retryCount = 50)
        {
            return WaitForFile(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None, retryCount);
        }

        public static Stream WaitForReadStream(string filePath, int retryCount = 50)
        {
            return WaitForFile(filePath, FileMode.OpenOrCreate, FileAccess.Read, FileShare.Read, retryCount);
        }

        public static Stream WaitForWriteStream(string filePath, int retryCount = 50)
        {
            return WaitForFile(filePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None, retryCount);
        }

        /// <summary>
        /// The predicate limits retries to IOException and UnauthorizedAccessException, and
        /// overwrite: true lets Move replace an existing destination file.
        /// </summary>
        public static void WaitToReplaceFile(string sourcePath, string destinationPath, int retryCount = 50)
        {
#pragma warning disable CS0618
            MobiRetry.Policy.Retry(_ => File.Move(sourcePath, destinationPath, overwrite: true), CreateBackoff(retryCount), exception => exception is IOException || exception is UnauthorizedAccessException, CancellationToken.None);
#pragma warning restore CS0618
        }

        private static Stream WaitForFile(string filePath, FileMode mode, FileAccess access, FileShare fileShare, int retryCount)
        {
            return MobiRetry.Policy.Retry(_ => File.Open(filePath, mode, access, fileShare), CreateBackoff(retryCount), CancellationToken.None);
        }

        /// <summary>
        /// Delays are built from a 50 ms minimum and a 300 ms maximum, with retryCount passed as
        /// the count.
        /// </summary>
        private static IEnumerable<TimeSpan> CreateBackoff(int retryCount)
        {
            var minDelay = TimeSpan.FromMilliseconds(50);
            var maxDelay = TimeSpan.FromMilliseconds(300);

            return MobiRetry.Backoff.AwsDecorrelatedJitterBackoff(minDelay, maxDelay, retryCount);
        }
    }
}

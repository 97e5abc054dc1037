/*
 * Checks that StreamHelper.WaitForReadWriteStream waits while another handle holds a temp file
 * with FileShare.None, returns a writable stream once that handle is released, and throws an
 * IOException-derived error when its retry limit runs out.
 */
using MiraLor.Utils;
using Xunit;

namespace MiraLor.Tests
{
    public class StreamHelperTests
    {
        [Fact]
        public async Task WaitForReadWriteStream_OpensTheFileOnceItsHolderLetsGo()
        {
            var path = Path.GetTempFileName();
            try
            {
                var holder = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                var waiting = Task.Run(() => StreamHelper.WaitForReadWriteStream(path));

                await Task.Delay(500);
                Assert.False(waiting.IsCompleted);

                holder.Dispose();
                // WaitAsync caps the wait at ten seconds, so a helper that never succeeds fails
                // the test instead of hanging it.
                using var stream = await waiting.WaitAsync(TimeSpan.FromSeconds(10));
                Assert.True(stream.CanWrite);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void WaitForReadWriteStream_ThrowsWhenTheRetriesRunOut()
        {
            var path = Path.GetTempFileName();
            try
            {
                // The handle stays open for the whole call, so every retry fails; using var closes
                // it at the end of the try block, before finally deletes the file.
                using var holder = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None);

                Assert.ThrowsAny<IOException>(() => StreamHelper.WaitForReadWriteStream(path, 2));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}

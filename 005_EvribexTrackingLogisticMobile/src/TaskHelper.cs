/*
 * Lets a SemaphoreSlim be held in a using block: TakeAsync or Take waits for a slot and returns a
 * holder whose Dispose releases it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Evribex.Tracking.Logistic.Mobile
{
    public static class TaskHelper
    {
        public static async Task<IDisposable> TakeAsync(this SemaphoreSlim semaphore, CancellationToken cancellation = default)
        {
            // If cancellation fires during the wait, WaitAsync throws before any holder exists, so
            // nothing needs releasing; ConfigureAwait(true) resumes on the captured context.
            await semaphore.WaitAsync(cancellation).ConfigureAwait(true);
            return new SemHolder(semaphore);
        }

        public static IDisposable Take(this SemaphoreSlim semaphore)
        {
            semaphore.Wait();
            return new SemHolder(semaphore);
        }

        private class SemHolder : IDisposable
        {
            private readonly SemaphoreSlim taken;

            public SemHolder(SemaphoreSlim taken)
            {
                this.taken = taken;
            }

            public void Dispose()
            {
                taken.Release();
            }
        }
    }
}

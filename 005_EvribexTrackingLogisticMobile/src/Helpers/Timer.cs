/*
 * Runs a callback once after a delay on the Xamarin.Forms device timer, whose callback returns
 * false so it never repeats. Stop swaps in a fresh CancellationTokenSource and cancels the old
 * one, so pending starts skip the callback while later Start calls run normally.
 */
using System;
using System.Threading;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile.Helpers
{
    public class Timer
    {
        private readonly TimeSpan timespan;
        private readonly Action callback;
        private CancellationTokenSource cancellation;

        public Timer(TimeSpan timespan, Action callback)
        {
            this.timespan = timespan;
            this.callback = callback;
            this.cancellation = new CancellationTokenSource();
        }

        public void Start()
        {
            CancellationTokenSource cts = cancellation; // safe copy
            Xamarin.Forms.Device.StartTimer(timespan,
                () =>
                {
                    if (cts.IsCancellationRequested) return false;
                    callback.Invoke();
                    return false;
                });
        }

        public void Stop()
        {
            Interlocked.Exchange(ref cancellation, new CancellationTokenSource()).Cancel();
        }
    }
}

/*
 * Runs a debounced live-notification synchronization whenever the stock movement date changes or
 * synchronizing becomes allowed. Either setter calls StartSync, which starts the Run loop: it
 * waits three seconds, invokes StartSynchronize, awaits the pendingSync task that method
 * publishes, and repeats while a newer date arrived meanwhile. The isSynchronizing flag stops a
 * second loop from starting while one runs. lastStockMovementNotificationDate holds the date last
 * handed to synchronization, and comparing it with lastStockMovementDate decides whether another
 * pass is needed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile.Synchronization
{
    public class BackgroundSynchronizer
    {
        readonly ILogger logger;
        readonly Func<SynchronizationEngine> syncEngineFactory;
        bool isSynchronizing;
        DateTimeOffset lastStockMovementDate;
        DateTimeOffset lastStockMovementNotificationDate;
        bool canSynchronize;
        Task pendingSync = Task.CompletedTask;

        public BackgroundSynchronizer(ILogger<BackgroundSynchronizer> logger, Func<SynchronizationEngine> syncEngineFactory)
        {
            this.logger = logger;
            this.syncEngineFactory = syncEngineFactory;

            // Because lastStockMovementDate starts at its default value, this makes the two dates
            // differ, so the first enabling of CanSynchronize starts a sync even if no movement
            // date was ever set.
            lastStockMovementNotificationDate = DateTimeOffset.UtcNow;
        }

        public DateTimeOffset LastStockMovementDate
        {
            get => lastStockMovementDate;
            set
            {
                if (lastStockMovementDate == value) return;
                lastStockMovementDate = value;

                StartSync();
            }
        }

        public bool CanSynchronize
        {
            get => canSynchronize;
            set
            {
                if (canSynchronize == value) return;
                canSynchronize = value;

                // Enabling starts a sync only when a movement date arrived that has not been
                // synchronized, for example one set while synchronizing was disabled.
                if (canSynchronize && lastStockMovementNotificationDate != lastStockMovementDate)
                    StartSync();
            }
        }

        async void StartSync()
        {
            if (!isSynchronizing && CanSynchronize)
                await Run(StartSynchronize, TimeSpan.FromSeconds(3));
        }

        /// <summary>
        /// async void: Run invokes this without awaiting it, and waits on pendingSync before the
        /// loop check.
        /// </summary>
        async void StartSynchronize()
        {
            if (!CanSynchronize) return;

            var syncDone = new TaskCompletionSource<bool>();
            // StartSynchronize runs synchronously up to its first await, so pendingSync is
            // replaced before Invoke returns in Run and the await there waits for this pass.
            pendingSync = syncDone.Task;

            // Recorded before the engine call, so a movement date set during synchronization makes
            // the loop check differ and triggers another pass.
            lastStockMovementNotificationDate = lastStockMovementDate;

            var syncEngine = syncEngineFactory.Invoke();
            var result = await syncEngine.GoSynchronizeBackground(SyncTypes.LiveNotification);

            if (result == SyncResults.Error || result == SyncResults.SuccessWithWarning)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayToastAsync(new Xamarin.CommunityToolkit.UI.Views.Options.ToastOptions
                    {
                        BackgroundColor = Color.Red,
                        Duration = TimeSpan.FromSeconds(3),
                        MessageOptions = new Xamarin.CommunityToolkit.UI.Views.Options.MessageOptions
                        {
                            Message = Properties.Resources.LiveNotification_LiveNotificationFailed
                        }
                    });
            }

            syncDone.TrySetResult(true);
        }

        public Task Run(Action action, TimeSpan period) => Run(action, period, CancellationToken.None);

        async Task Run(Action action, TimeSpan period, CancellationToken cancellationToken)
        {
            // Nothing starts while a run is going or synchronizing is not allowed.
            if (isSynchronizing || !CanSynchronize) return;

            isSynchronizing = true;
            // Subscribers get true when the loop starts and false when it ends.
            MessagingCenter.Send(this, "LiveNotificationSynchronizing", isSynchronizing);

            while (!cancellationToken.IsCancellationRequested)
            {
                // The delay groups movement dates set within the period into one pass.
                await Task.Delay(period, cancellationToken);
                if (!cancellationToken.IsCancellationRequested)
                {
                    action.Invoke();
                    await pendingSync;
                }

                // Stops when synchronizing is disabled or no new date came in during the pass.
                if (!CanSynchronize || lastStockMovementNotificationDate == lastStockMovementDate)
                    break;
                lastStockMovementNotificationDate = lastStockMovementDate;
            }

            isSynchronizing = false;
            MessagingCenter.Send(this, "LiveNotificationSynchronizing", isSynchronizing);
        }
    }
}

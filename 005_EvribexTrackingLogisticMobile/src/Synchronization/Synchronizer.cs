using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Evribex.Tracking.Logistic.Mobile.Application;
using Microsoft.Extensions.Logging;

namespace Evribex.Tracking.Logistic.Mobile.Synchronization
{
    /// <summary>
    /// When the device synchronizes on its own, as its SynchronizationModes device setting (names or a number) says.
    /// </summary>
    [Flags]
    public enum SynchronizationModes
    {
        None = 0,
        /// <summary>Synchronize when the device is put on its cradle.</summary>
        OnCraddle = 1,
        /// <summary>Synchronize before the first operation.</summary>
        On1ST = 2,
        /// <summary>Push each event as soon as it is finalized.</summary>
        PushAfterEvent = 4,
        /// <summary>Synchronize once a day between SpecifiedSyncTime and SpecifiedMaxSyncTime.</summary>
        RestartTraverse = 8
    }

    /// <summary>
    /// Runs the automatic synchronizations: on the daily time window of RestartTraverse mode, and on demand for the
    /// cradle and after-event modes.
    /// </summary>
    public class Synchronizer
    {
        private readonly Func<SynchronizationEngine> syncEngineFactory;
        private readonly IApplicationContext appContext;
        private readonly ILogger<Synchronizer> logger;
        private Timer timer;
        private object owner;
        private bool onHold;
        private DateTime lastWindowSync = DateTime.MinValue;

        public Synchronizer(Func<SynchronizationEngine> syncEngineFactory, IApplicationContext appContext, ILogger<Synchronizer> logger)
        {
            this.syncEngineFactory = syncEngineFactory;
            this.appContext = appContext;
            this.logger = logger;
        }

        private string Setting(string name) =>
            appContext.CurrentDevice?.DeviceSettings?.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase))?.Value;

        public SynchronizationModes Modes =>
            Enum.TryParse(Setting("SynchronizationModes"), true, out SynchronizationModes modes) ? modes : SynchronizationModes.None;

        /// <summary>
        /// The start of the daily synchronization window (time of day).
        /// </summary>
        public TimeSpan SpecifiedSyncTime => TimeSpan.TryParse(Setting("SpecifiedSyncTime"), out var time) ? time : TimeSpan.Zero;

        /// <summary>
        /// The end of the daily synchronization window (time of day).
        /// </summary>
        public TimeSpan SpecifiedMaxSyncTime => TimeSpan.TryParse(Setting("SpecifiedMaxSyncTime"), out var time) ? time : SpecifiedSyncTime;

        public bool IsOnSpecificSynchronizationMode(SynchronizationModes mode) => (Modes & mode) == mode && mode != SynchronizationModes.None;

        /// <summary>
        /// Checks every minute whether the daily window has come; the owner stops it.
        /// </summary>
        public void StartSpecificTimeSynchronizer(object owner)
        {
            if (!IsOnSpecificSynchronizationMode(SynchronizationModes.RestartTraverse)) return;
            this.owner = owner;
            timer ??= new Timer(_ => _ = OnTimer(), null, TimeSpan.Zero, TimeSpan.FromMinutes(1));
        }

        public void StopSpecificTimeSynchronizer(object owner)
        {
            if (this.owner != null && !ReferenceEquals(this.owner, owner)) return;
            timer?.Dispose();
            timer = null;
            this.owner = null;
        }

        public void PutSyncTimerOnHold() => onHold = true;

        public void FreeSyncTimerFromHold() => onHold = false;

        private async Task OnTimer()
        {
            var now = DateTime.Now;
            if (onHold || lastWindowSync.Date == now.Date) return;
            if (now.TimeOfDay < SpecifiedSyncTime || now.TimeOfDay > SpecifiedMaxSyncTime) return;
            lastWindowSync = now;
            await PerformAutomaticSync();
        }

        /// <summary>
        /// A full synchronization unless one is already going on.
        /// </summary>
        public async Task PerformAutomaticSync()
        {
            if (appContext.SyncOnGoing) return;
            try
            {
                var result = await syncEngineFactory().GoSynchronize(SyncTypes.Full);
                logger.LogInformation("Synchronizer:PerformAutomaticSync {Result}", result);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Synchronizer:PerformAutomaticSync");
            }
        }
    }
}

using System;
using System.Threading;

namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// Tracks the user session against the device's inactivity timeout. Setting the duration starts
    /// (or restarts) the session; when it runs out, OnSessionExpired is raised once.
    /// </summary>
    public sealed class SessionManager
    {
        public static SessionManager Instance { get; } = new SessionManager();

        private Timer timer;
        private TimeSpan sessionDuration;

        public EventHandler OnSessionExpired { get; set; }

        public DateTimeOffset? SessionExpirationTime { get; private set; }

        public TimeSpan SessionDuration
        {
            get => sessionDuration;
            set
            {
                sessionDuration = value;
                EndTrackSession();
                if (value <= TimeSpan.Zero)
                {
                    return;
                }

                SessionExpirationTime = DateTimeOffset.Now + value;
                timer = new Timer(_ => OnSessionExpired?.Invoke(this, EventArgs.Empty), null, value, Timeout.InfiniteTimeSpan);
            }
        }

        public void EndTrackSession()
        {
            timer?.Dispose();
            timer = null;
        }
    }
}

/*
 * Keeps one long-lived HTTP stream open to the server while the device uses stock control,
 * reconnecting 10 seconds after any drop. Screens steer it through MessagingCenter messages:
 * connect, disconnect, and whether the background synchronizer may run. Each date read from the
 * stream is stored on the synchronizer. Connection changes are broadcast on the main thread so
 * that screens can show the channel's state.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Evribex.Mobile.Communication;
using Evribex.Tracking.Logistic.Mobile.Application;
using Evribex.Tracking.Logistic.Mobile.Communication;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile.Synchronization.RealTime
{
    /// <summary>
    /// The channel on which the server tells the device that stock movements changed.
    /// </summary>
    public interface ILiveNotification : IHostedService
    {
        bool IsEnabled { get; }

        bool IsConnected { get; }
    }

    /// <summary>
    /// Listens to the server's live notifications as a server-sent event stream (GET {BaseNotification}events with the
    /// device's bearer token; each "data:" line carries the date of the latest stock movement) and hands each date to
    /// the background synchronizer. The screens connect and disconnect it, and tell it when a sync may run.
    /// </summary>
    public class LiveNotification : ILiveNotification
    {
        private readonly IAppSettingsManager settings;
        private readonly AccessTokenHolder tokenHolder;
        private readonly BackgroundSynchronizer backgroundSynchronizer;
        private readonly IApplicationContext appContext;
        private readonly ILogger<LiveNotification> logger;
        /// <summary>
        /// Not null while a listen loop runs: Connect uses it to refuse a second loop, and
        /// Disconnect cancels and clears it.
        /// </summary>
        private CancellationTokenSource listening;

        public LiveNotification(IAppSettingsManager settings, AccessTokenHolder tokenHolder, BackgroundSynchronizer backgroundSynchronizer,
            IApplicationContext appContext, ILogger<LiveNotification> logger)
        {
            this.settings = settings;
            this.tokenHolder = tokenHolder;
            this.backgroundSynchronizer = backgroundSynchronizer;
            this.appContext = appContext;
            this.logger = logger;
        }

        /// <summary>
        /// Live notifications concern stock movements, so they are on when the device uses stock control.
        /// </summary>
        public bool IsEnabled => appContext.DeviceSettings.StockControl == StockControlMode.Use;

        public bool IsConnected { get; private set; }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            MessagingCenter.Subscribe<object>(this, "LiveNotificationConnect", _ => Connect());
            MessagingCenter.Subscribe<object>(this, "LiveNotificationDisconnect", _ => Disconnect());
            MessagingCenter.Subscribe<object, bool>(this, "LiveNotificationCanSynchronize", (_, can) => backgroundSynchronizer.CanSynchronize = can);
            // Connects at start-up only when the token holder has a refresh token; otherwise it
            // waits for the connect message.
            if (tokenHolder.HasRefreshToken) Connect();
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            // Unsubscribe must repeat each subscription's type arguments, or the handler stays
            // registered.
            MessagingCenter.Unsubscribe<object>(this, "LiveNotificationConnect");
            MessagingCenter.Unsubscribe<object>(this, "LiveNotificationDisconnect");
            MessagingCenter.Unsubscribe<object, bool>(this, "LiveNotificationCanSynchronize");
            Disconnect();
            return Task.CompletedTask;
        }

        private void Connect()
        {
            if (listening != null) return;
            bool enabled;
            try
            {
                // IsEnabled reads the device settings, which can throw when they are not available
                // yet; the error is logged and no connection is attempted.
                enabled = IsEnabled;
            }
            catch (Exception e)
            {
                logger.LogWarning(e, "LiveNotification:Connect the device settings are not available");
                return;
            }

            if (!enabled) return;
            var url = settings.GetKnownUrls().BaseNotification + "events";
            listening = new CancellationTokenSource();
            // Not awaited: Listen handles its own errors and ends only when this token is
            // cancelled.
            _ = Listen(url, listening.Token);
        }

        private void Disconnect()
        {
            listening?.Cancel();
            // Cleared so that a later Connect can start a new loop; the old loop keeps its
            // cancelled token and exits.
            listening = null;
            SetConnected(false);
        }

        private void SetConnected(bool connected)
        {
            // Broadcasts only real changes, so the repeated false from the retry loop sends
            // nothing.
            if (IsConnected == connected) return;
            IsConnected = connected;
            Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(this, "LiveNotificationConnectionChanged", connected));
        }

        private async Task Listen(string url, CancellationToken cancellationToken)
        {
            // No timeout, because the event stream is meant to stay open indefinitely.
            using var client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    using var request = new HttpRequestMessage(HttpMethod.Get, url);
                    request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("text/event-stream"));
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await tokenHolder.GetAccessToken(false));
                    // ResponseHeadersRead returns as soon as the headers arrive, instead of
                    // buffering a body that never ends.
                    using var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
                    // After a 401 the token is requested again with true; EnsureSuccessStatusCode
                    // then throws, and the retry after the delay builds a new request with a new
                    // header.
                    if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized) await tokenHolder.GetAccessToken(true);
                    response.EnsureSuccessStatusCode();
                    SetConnected(true);
                    using var reader = new StreamReader(await response.Content.ReadAsStreamAsync(cancellationToken));
                    // ReadLineAsync returns null when the server closes the stream, which ends the
                    // inner loop and leads to the reconnect delay.
                    while (!cancellationToken.IsCancellationRequested && await reader.ReadLineAsync(cancellationToken) is { } line)
                    {
                        // Only "data:" lines count; the text after those five characters is
                        // trimmed and parsed, and other lines or unparsable dates are skipped.
                        if (line.StartsWith("data:", StringComparison.Ordinal)
                            && DateTimeOffset.TryParse(line.Substring(5).Trim(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var date))
                        {
                            backgroundSynchronizer.LastStockMovementDate = date;
                        }
                    }
                }
                catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
                {
                    break;
                }
                catch (Exception e)
                {
                    logger.LogWarning(e, "LiveNotification:Listen the channel dropped");
                }

                // Reached after any drop or error, so the state shows disconnected during the
                // 10-second wait.
                SetConnected(false);
                try
                {
                    await Task.Delay(TimeSpan.FromSeconds(10), cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    // Disconnect during the wait ends the loop at once instead of reconnecting.
                    break;
                }
            }
        }
    }
}

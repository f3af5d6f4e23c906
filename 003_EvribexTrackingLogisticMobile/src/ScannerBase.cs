using System;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Microsoft.Extensions.Logging;

namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// Base of every scanner manager. A manager raises OnScanEvent for each read; listeners registered through
    /// RegisterScanListener receive it.
    /// </summary>
    public abstract class ScannerBase : IScanner
    {
        protected ScannerBase(ILogger logger)
        {
            Logger = logger;
        }

        public ILogger Logger { get; }

        // Fields, not events: the managers and their nested receivers invoke them.
        public EventHandler<CodeScanCompletedEventArgs> OnScanEvent;
        public Action<ScannerEvent> OnEvent;

        public ScannerMode ScannerMode { get; set; }
        public bool IsScanning { get; protected set; }

        /// <summary>
        /// Whether 1D codes (Code 128, SSCC labels) are delivered; the scanner factory sets it from the app's setting.
        /// </summary>
        public bool Enable1DSymbols { get; protected set; }

        /// <summary>
        /// A scanner of the camera family reads on a screen of its own, over the operation's screen.
        /// </summary>
        public virtual bool IsCameraDevice => GetScannerType().GetFamily() == ScannerFamily.Camera;
        public virtual bool MediaInitialized => true;

        public abstract ScannerConnectionStatus ConnectionStatus { get; set; }
        public abstract int AntennaPower { get; }
        public abstract ScannerType GetScannerType();
        public abstract void Connect();
        public abstract void Disconnect();
        public abstract bool HasCameraCapability();
        public abstract bool HasScanContinuoslyCapability();

        public virtual void Release()
        {
        }

        public virtual int? GetContinuousScanTimeout() => null;

        public virtual void StartScanning(ScannerMode scannerMode = ScannerMode.OneShot)
        {
            ScannerMode = scannerMode;
            IsScanning = true;
        }

        public virtual void StopScanning()
        {
            IsScanning = false;
        }

        public virtual void SetAllSymbologiesEnabled(bool enabled)
        {
        }

        public virtual void SetSymbologyEnabled(CodeType symbology, bool enabled)
        {
        }

        public virtual void Set1DSymbolsEnabled(bool enabled)
        {
            Enable1DSymbols = enabled;
        }

        public virtual ScannerDescriptor GetDescriptor() => null;

        public virtual Xamarin.Forms.View GetCodeScanConfigView() => null;

        protected virtual void Vibrate(int durationMs)
        {
        }

        protected virtual void GetNotificationEffect(ScannerNotificationType type, out string soundEffect, out int vibrationDuration)
        {
            (soundEffect, vibrationDuration) = type switch
            {
                ScannerNotificationType.Success => ("success", 100),
                ScannerNotificationType.Fail => ("error", 500),
                ScannerNotificationType.NotIdentified => ("warning", 300),
                _ => (string.Empty, 0)
            };
        }

        /// <summary>
        /// The device's own feedback for the notification; the base vibrates.
        /// </summary>
        public virtual void Notify(ScannerNotificationType type)
        {
            GetNotificationEffect(type, out _, out var vibrationDuration);
            if (vibrationDuration > 0)
            {
                Vibrate(vibrationDuration);
            }
        }

        /// <summary>
        /// Gives the device feedback when the user's setting asks for a beep, and a vibration when haptic.
        /// </summary>
        public void Notify(ScannerNotificationType type, ScannerNotifications notifications, bool haptic)
        {
            if (notifications == ScannerNotifications.Beep)
            {
                Notify(type);
            }
            else if (haptic)
            {
                GetNotificationEffect(type, out _, out var vibrationDuration);
                if (vibrationDuration > 0)
                {
                    Vibrate(vibrationDuration);
                }
            }
        }

        /// <summary>
        /// Hands each read to the listener until the returned handle is disposed.
        /// </summary>
        public IDisposable RegisterScanListener(Action<CodeScanCompletedEventArgs> listener)
        {
            EventHandler<CodeScanCompletedEventArgs> handler = (_, args) => listener(args);
            OnScanEvent += handler;
            return new Subscription(() => OnScanEvent -= handler);
        }

        /// <summary>
        /// Delivers a code as if the device had read it.
        /// </summary>
        public void SendSimulatorCode(string code)
        {
            OnScanEvent?.Invoke(this, new CodeScanCompletedEventArgs
            {
                Code = code,
                Status = CodeScanCompletedStatus.Success,
                TypeData = "SIMULATOR",
                IsFinished = true
            });
        }

        private sealed class Subscription : IDisposable
        {
            private Action unsubscribe;

            public Subscription(Action unsubscribe) => this.unsubscribe = unsubscribe;

            public void Dispose()
            {
                unsubscribe?.Invoke();
                unsubscribe = null;
            }
        }
    }
}

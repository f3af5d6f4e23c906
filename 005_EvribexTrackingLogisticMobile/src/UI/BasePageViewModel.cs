/*
 * Base for page view models: holds the logger, reads the app-wide context, navigation and UI
 * services from App.Current on each access, and can show a progress dialog for as long as a flag
 * stays set.
 */
using Evribex.Tracking.Logistic.Mobile.Synchronization;
using Microsoft.Extensions.Logging;
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Evribex.Tracking.Logistic.Mobile.Application;

namespace Evribex.Tracking.Logistic.Mobile.UI
{
    public abstract class BasePageViewModel : BaseNotificationObject, IViewModel
    {
        /// <summary>
        /// Polled by DisplayActivityIndicator: set it true before the call and false to close the
        /// dialog.
        /// </summary>
        public bool IsActivityIndicatorRunning;

        protected IApplicationContext AppContext => Evribex.Tracking.Logistic.Mobile.App.Current.Context;

        protected INavigationService NavigationService => App.Current.NavigationService;

        protected IFormsInteractionService UIService => App.Current.FormsInteractionService;

        protected ILogger Logger { get; }

        protected BasePageViewModel(ILogger logger)
        {
            Logger = logger;
        }

        /// <summary>
        /// Shows a progress dialog and polls the flag every 200 ms on a thread-pool task. After 60
        /// seconds it clears the flag itself, and the dialog is disposed on return. Returns true in
        /// every path.
        /// </summary>
        public async Task<bool> DisplayActivityIndicator(string indicatorMessage)
        {
            using var dlg = PopupDialogs.ShowProgressDialog(indicatorMessage);
            bool retValue = true;
            await Task.Run(() =>
            {
                var start = DateTime.Now;
                while (IsActivityIndicatorRunning)
                {
                    if (start.AddSeconds(60) < DateTime.Now)
                    {
                        IsActivityIndicatorRunning = false;
                    }

                    Thread.Sleep(200);
                }
            });
            return retValue;
        }
    }
}

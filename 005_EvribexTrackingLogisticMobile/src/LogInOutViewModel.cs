/*
 * Drives the PIN login page, which swaps a single content area between a user list and a PIN pad.
 * Picking a user clears any typed PIN and shows the pad. Every pad key goes through PinButton,
 * which keeps the typed digits in one string and checks them once they are long enough. On success
 * it makes the user active, sets the session duration again, sends RefreshUserName and closes the
 * modal page. Cancel shows the list again, and Synchronize runs a manual synchronization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.Services;
using Evribex.Tracking.Logistic.Mobile.Synchronization;
using Evribex.Tracking.Logistic.Mobile.UI;
using Evribex.Tracking.Logistic.Mobile.Views;
using Microsoft.Extensions.Logging;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// The PIN login: the user is picked from the device's users, then types the PIN; a right PIN makes the user
    /// the active one and starts the session, a wrong one shakes the bullets and clears the entry.
    /// </summary>
    public class LogInOutViewModel : BasePageViewModel
    {
        private readonly IPinService pinService;
        private readonly MenuViewModel menu;
        /// <summary>
        /// Both views are built once and reused. Switching back and forth shows the same instances,
        /// and ContentView rebinds each one to this view model.
        /// </summary>
        private readonly UserSelectionView userSelectionView = new UserSelectionView();
        private readonly PinView pinView = new PinView();
        private View contentView;
        private RUser selectedUser;
        /// <summary>
        /// Starts empty rather than null, because EnteredPinLength and ShowBackspace read its
        /// Length.
        /// </summary>
        private string enteredPin = string.Empty;

        public LogInOutViewModel(ILogger<LogInOutViewModel> logger, IPinService pinService, Func<SynchronizationEngine> syncEngineFactory,
            AppFooterViewModel appFooter, MenuViewModel menu) : base(logger)
        {
            this.pinService = pinService;
            this.menu = menu;
            AppFooter = appFooter;
            SelectedUserCommand = new Command<ItemTappedEventArgs>(e => SelectUser(e?.Item as RUser));
            PinButtonCommand = new Command<string>(async key => await PinButton(key));
            CancelPinEntryCommand = new Command(() => ContentView = userSelectionView);
            // The factory is asked for an engine on each tap, not once at construction.
            Synchronize = new Command(async () => await syncEngineFactory().GoSynchronize(SyncTypes.Manual));
            ContentView = userSelectionView;
        }

        public View ContentView
        {
            get => contentView;
            set
            {
                // The binding context is set before the change is raised, so the new view is bound
                // to this view model when it appears. A null view is passed on to SetProperty
                // without one.
                if (value != null)
                    value.BindingContext = this;
                SetProperty(ref contentView, value);
            }
        }

        /// <summary>
        /// Queries the store and sorts by full name on every read; nothing is cached, so HasUsers
        /// runs the query again.
        /// </summary>
        public List<RUser> Users => AppContext.Realm.All<RUser>().ToList().OrderBy(u => u.FullName).ToList();

        public bool HasUsers => Users.Any();

        public bool CanSynchronize => true;

        public AppFooterViewModel AppFooter { get; }

        // The brand block shows what the menu shows.
        public string TLCode => menu.TLCode;

        public string DeviceCode => menu.DeviceCode;

        public string UserName => selectedUser?.FullName;

        public string TransportBrandCode => menu.TransportBrandCode;

        public string EnforceSyncModeLabel => menu.EnforceSyncModeLabel;

        public string TrackingLocationBrandIcon => menu.TrackingLocationBrandIcon;

        public int EnteredPinLength => enteredPin.Length;

        public bool ShowBackspace => enteredPin.Length > 0;

        public bool ShowCancel => true;

        public Command<ItemTappedEventArgs> SelectedUserCommand { get; }

        public Command<string> PinButtonCommand { get; }

        public Command CancelPinEntryCommand { get; }

        public Command Synchronize { get; }

        private void SelectUser(RUser user)
        {
            if (user == null)
                return;
            selectedUser = user;
            SetPin(string.Empty);
            RaisePropertyChanged(nameof(UserName));
            ContentView = pinView;
        }

        /// <summary>
        /// A digit adds to the PIN, "DEL" takes the last one back; the PIN is checked once it is as long as the
        /// user's PIN.
        /// </summary>
        internal async Task PinButton(string key)
        {
            if (key == "DEL")
            {
                // Drops the last digit. On an empty PIN it sets the same empty string, and the
                // change notifications are still raised.
                SetPin(enteredPin.Length > 0 ? enteredPin.Substring(0, enteredPin.Length - 1) : enteredPin);
                return;
            }
            SetPin(enteredPin + key);
            // Waits until the entry is as long as the stored PIN. For a stored PIN "1234", the
            // third key returns here and the fourth reaches Verify. With no selected user or no
            // stored PIN the length is 0, so the first key already leads to a check.
            if (enteredPin.Length < (selectedUser?.PINCode?.Length ?? 0))
                return;
            if (pinService.Verify(selectedUser, enteredPin))
            {
                AppContext.CurrentActiveUser = selectedUser;
                // Assigns the duration to itself, which runs its setter again with the same value.
                SessionManager.Instance.SessionDuration = SessionManager.Instance.SessionDuration;
                // Tells RefreshUserName subscribers that the active user changed.
                MessagingCenter.Send(this, "RefreshUserName");
                await NavigationService.PopModal();
            }
            else
            {
                // The entry is cleared only after the animation finishes, so the bullets still
                // show the full wrong entry while they move.
                await pinView.AnimateBullets();
                SetPin(string.Empty);
            }
        }

        private void SetPin(string pin)
        {
            enteredPin = pin;
            // Both properties derive from enteredPin, so every change to it goes through SetPin to
            // notify them.
            RaisePropertyChanged(nameof(EnteredPinLength));
            RaisePropertyChanged(nameof(ShowBackspace));
        }
    }
}

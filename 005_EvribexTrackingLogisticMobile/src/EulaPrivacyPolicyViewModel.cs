using System;
using Evribex.Tracking.Logistic.Mobile.Properties;
using Evribex.Tracking.Logistic.Mobile.UI;
using Evribex.Tracking.Logistic.Mobile.Views;
using Xamarin.Forms;
using Microsoft.Extensions.Logging;

namespace Evribex.Tracking.Logistic.Mobile
{
    /// Provides data for EULA / Privacy policy UI.
    public class EulaPrivacyPolicyViewModel : BasePageViewModel
    {
        /// <summary>
        /// Which document is on screen. The command toggles between the two values.
        /// </summary>
        private enum DisplayMode : byte
        {
            Eula = 0,
            Privacy = 1
        }

        private readonly EulaPrivacyContentView _eulaContentView = new EulaPrivacyContentView();
        protected View _view;
        /// <summary>
        /// The starting values match what DisplayEulaPrivacyMode sets for Privacy, so the first
        /// screen shows the privacy policy with a button to switch to the licence terms.
        /// </summary>
        private DisplayMode _mode = DisplayMode.Privacy;
        private string _displayText = Properties.Resources.EulaPrivacy_PrivacyPayloadText;
        private string _headerText = Properties.Resources.EulaPrivacy_PrivacyHeaderText;
        private string _showEulaPrivacyButtonText = Properties.Resources.EulaPrivacy_ShowEula;

        /// Gets or sets a value indicating whether the Eula / privacy policy preview
        /// screen can return to its parent screen.
        /// <remarks>
        /// True when the Eula / privacy policy preview
        /// was presented from the About screen.
        /// </remarks>
        public bool IsBackBackVisible { get; set; }

        /// Scroll to top view
        public event EventHandler OnScrollToTop;

        /// Gets or sets the UI element that displays the old school web view.
        public View ContentView
        {
            get { return _view; }
            set
            {
                _view = value;
                RaiseCurrentPropertyChanged(nameof(ContentView));
            }
        }

        /// Gets or sets the command that executes the callback that switches the operation of the ViewModel.
        public Command SwitchEulaPrivacyCommand { get; set; }

        public Command GoBackCommand => new Command(async () => await NavigationService.Pop());

        /// Gets or sets the page display text.
        public string DisplayText
        {
            get { return _displayText; }
            set
            {
                _displayText = value;
                RaiseCurrentPropertyChanged(nameof(DisplayText));
            }
        }

        /// Gets or sets the Eula / Privacy page header text.
        public string HeaderText
        {
            get { return _headerText; }
            set
            {
                _headerText = value;
                RaiseCurrentPropertyChanged(nameof(HeaderText));
            }
        }

        /// Gets or sets the "Eula / Privacy" button text.
        public string ShowEulaPrivacyButtonText
        {
            get { return _showEulaPrivacyButtonText; }
            set
            {
                _showEulaPrivacyButtonText = value;
                RaiseCurrentPropertyChanged(nameof(ShowEulaPrivacyButtonText));
            }
        }

        public EulaPrivacyPolicyViewModel(ILogger<EulaPrivacyPolicyViewModel> logger) : base(logger)
        {
            // The command must exist before the page binds to it. The display call then syncs the
            // texts with the mode field.
            SwitchEulaPrivacyCommand = new Command(SwitchEulaPrivacyMode);
            DisplayEulaPrivacyMode();
            // One content view is kept for the whole life of this view model, and switching modes
            // changes only the bound texts.
            ContentView = _eulaContentView;
        }

        /// <summary>
        /// Flips between the two documents, refreshes the texts, then asks the view to scroll to
        /// the top so the new text does not open at the old scroll position.
        /// </summary>
        protected void SwitchEulaPrivacyMode()
        {
            if (_mode == DisplayMode.Privacy)
            {
                _mode = DisplayMode.Eula;
                DisplayEulaPrivacyMode();
            }
            else
            {
                _mode = DisplayMode.Privacy;
                DisplayEulaPrivacyMode();
            }
            // Scroll to top
            OnScrollToTop?.Invoke(this, null);
        }

        /// <summary>
        /// Sets all three texts from the current mode. The button always offers the document that
        /// is not on screen.
        /// </summary>
        private void DisplayEulaPrivacyMode()
        {
            if (_mode == DisplayMode.Privacy)
            {
                DisplayText = Resources.EulaPrivacy_PrivacyPayloadText;
                HeaderText = Resources.EulaPrivacy_PrivacyHeaderText;
                ShowEulaPrivacyButtonText = Resources.EulaPrivacy_ShowEula;
            }
            else
            {
                DisplayText = Resources.EulaPrivacy_EulaPayloadText;
                HeaderText = Resources.EulaPrivacy_EulaHeaderText;
                ShowEulaPrivacyButtonText = Resources.EulaPrivacy_ShowPrivacy;
            }
        }
    }
}

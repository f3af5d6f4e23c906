/*
 * Adapts an Acr.UserDialogs progress dialog to the sync display. The dialog comes from
 * PopupDialogs.ShowProgressDialog at construction, and title, percentage, visibility and Show and
 * Hide all forward to it.
 */
using Acr.UserDialogs;

namespace Evribex.Tracking.Logistic.Mobile.Synchronization
{
    public class SyncProgressDialog : ISyncDisplay
    {
        public SyncProgressDialog(string title = "", bool isDeterministic = true)
        {
            this.UiControl = PopupDialogs.ShowProgressDialog(title, isDeterministic);
        }

        private IProgressDialog UiControl { get; set; }

        public string Title
        {
            get { return this.UiControl.Title; }
            set { this.UiControl.Title = value; }
        }

        public int PercentComplete
        {
            get { return this.UiControl.PercentComplete; }
            set { this.UiControl.PercentComplete = value; }
        }

        public bool IsShowing
        {
            get { return this.UiControl.IsShowing; }
        }

        /// <summary>
        /// A dialog still on screen is hidden before it is released.
        /// </summary>
        public void Dispose()
        {
            if (this.UiControl != null)
            {
                if (this.UiControl.IsShowing)
                    this.UiControl.Hide();
                this.UiControl.Dispose();
            }
        }

        /// <summary>
        /// This display shows no step messages; only the title and the percentage report progress.
        /// </summary>
        public void ShowStepInfo(string stepInfo)
        {
            // do nothing 
        }

        public void Hide()
        {
            this.UiControl.Hide();
        }

        public void Show()
        {
            this.UiControl.Show();
        }
    }
}

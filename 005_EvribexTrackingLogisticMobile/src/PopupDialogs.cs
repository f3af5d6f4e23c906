/*
 * Opens an Acr.UserDialogs progress dialog. The shorter overloads fall through to the full one,
 * filling in defaults.
 */
using System;
using Acr.UserDialogs;

namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// Shows the progress dialogs of long operations (synchronization, clean-up, SSCC retrieval, printing).
    /// </summary>
    public static class PopupDialogs
    {
        public static IProgressDialog ShowProgressDialog(string title) => ShowProgressDialog(title, false);

        /// <summary>
        /// This overload and the one above pass no cancel text and no cancel callback. The one
        /// above also makes the dialog indeterminate.
        /// </summary>
        public static IProgressDialog ShowProgressDialog(string title, bool deterministic) => ShowProgressDialog(title, null, deterministic, null);

        public static IProgressDialog ShowProgressDialog(string title, string cancelText, bool deterministic, Action onCancel)
        {
            // The dialog goes back to the caller, which updates its progress and closes it.
            return UserDialogs.Instance.Progress(new ProgressDialogConfig
            {
                Title = title,
                IsDeterministic = deterministic,
                CancelText = cancelText,
                OnCancel = onCancel
            });
        }
    }
}

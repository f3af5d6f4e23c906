/*
 * Reports sync progress as a three-second toast for each step message instead of as a progress
 * dialog. Title and PercentComplete are only stored, and IsShowing only tracks Show and Hide calls
 * plus the reset after each toast.
 */
using System;
using Acr.UserDialogs;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile.Synchronization
{
    public class LiveProgressDialog : ISyncDisplay
    {
        public string Title { get; set; } = String.Empty;
        public int PercentComplete { get; set; }

        private bool isShowing;
        public bool IsShowing
        {
            get => this.isShowing;
            set => isShowing = value;
        }

        public void Dispose()
        {

        }

        /// <summary>
        /// Async void, so the caller resumes at the first await and cannot observe the toast or its
        /// exceptions; isShowing is cleared only after the toast has finished.
        /// </summary>
        public async void ShowStepInfo(string stepInfo)
        {
            await Xamarin.Forms.Application.Current.MainPage.DisplayToastAsync(new ToastOptions
            {
                Duration = TimeSpan.FromSeconds(3),
                MessageOptions = new MessageOptions
                {
                    Message = stepInfo
                }
            });

            this.isShowing = false;
        }

        public void Hide()
        { 
            this.isShowing = false;
        }

        public void Show()
        {
            this.isShowing = true;
        }
    }
}

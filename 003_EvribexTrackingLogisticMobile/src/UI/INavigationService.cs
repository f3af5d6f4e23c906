/*
 * Declares the navigation contract: confirm and message dialogs, pushing pages by view model,
 * popping with a chosen transition, modal handling, lookups of the current page and view model,
 * and switching the root page.
 */
using Evribex.Tracking.Logistic.Mobile.Enums;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile.UI
{
    public interface INavigationService
    {
        Task<bool> Confirm(string title, string message, string accept, string cancel);

        Task MessageBox(string title, string message, string cancel);

        void ExecuteRefreshTimerCallback();

        Page FirstPage { get; }

        Page GetModalPageOpen();

        Page GetPageByViewModel(object viewModel);

        Page GetPageByViewModel<T>() where T : IViewModel;

        bool IsModalOpen();

        /// <summary>
        /// Pop and Push default to SlideFromRight, the same value BaseContentPage passes when going
        /// back.
        /// </summary>
        Task Pop(TransitionType transitionType = TransitionType.SlideFromRight);
        Task PopModal();
        Task PopToRoot();

        Task Push(object viewModel, TransitionType transitionType = TransitionType.SlideFromRight);
        Task Push<T>(TransitionType transition = TransitionType.SlideFromRight, Action<T> init = null) where T : class, INotifyPropertyChanged;

        /// <summary>
        /// Unlike Push&lt;T&gt;, PushModal&lt;T&gt; requires IViewModel and takes no transition or
        /// init callback.
        /// </summary>
        Task PushModal<T>() where T : IViewModel;

        void ReinitializeMenu();

        Page CurrentPage { get; }

        object CurrentViewModel { get; }

        void SetEnrollmentAsRoot();

        void SetMenuAsRoot();

        Type previousModalPageType { get; }
    }
}

/*
 * Maps view model types to page types and drives a Xamarin.Forms navigation stack with them. A
 * page is resolved from the service provider, or created by its default constructor, given the
 * view model as binding context, and then pushed or inserted as root. InitializeNavigation must
 * run first; until then Navigation is null and most calls simply return. The workingPageType and
 * workingModalPageType fields record the page type expected on top, so a repeated push of the same
 * type and a pop that doesn't match the top are ignored. Popped pages have their view models
 * detached and disposed, and a prioritized list of refresh callbacks can be run on demand.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Evribex.Tracking.Logistic.Mobile.Controls;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.ViewModels;
using Evribex.Tracking.Logistic.Mobile.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Evribex.Tracking.Logistic.Mobile.UI
{
    public sealed class NavigationService : INavigationService
    {
        /// <summary>
        /// Keyed on the exact runtime type of the view model. It is filled by the static
        /// constructor, and Register can still add or overwrite entries later.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<Type, Type> modelToViewMapping;
        private Xamarin.Forms.INavigation Navigation;
        private TransitionNavigationPage NavigationPage;
        private const bool AnimatedTransitions = true;
        private const TransitionType DefaultTransitionType = TransitionType.SlideFromRight;
        private readonly ILogger<NavigationService> logger;
        private readonly IServiceProvider serviceProvider;
        private readonly Func<IScanner> scannerProvider;
        /// <summary>
        /// Type of the page this service last pushed or popped to. It is compared with an incoming
        /// page type to skip a repeated push, and with the top page to allow a pop.
        /// </summary>
        private Type workingPageType;
        /// <summary>
        /// Same bookkeeping as workingPageType, kept for the modal stack.
        /// </summary>
        private Type workingModalPageType;
        /// <summary>
        /// Callbacks added by RegisterRefreshTimerCallback and run in priority order by
        /// ExecuteRefreshTimerCallback.
        /// </summary>
        private readonly System.Collections.Generic.List<SortedAction> _refreshTimerCallbacks = new System.Collections.Generic.List<SortedAction>();

        public NavigationService(ILogger<NavigationService> logger, IServiceProvider serviceProvider, Func<IScanner> scannerProvider)
        {
            this.logger = logger;
            this.serviceProvider = serviceProvider;
            this.scannerProvider = scannerProvider;
        }

        /// <summary>
        /// Runs once before the type is first used, so every mapping below exists before any page
        /// is requested.
        /// </summary>
        static NavigationService()
        {
            modelToViewMapping = new System.Collections.Generic.Dictionary<Type, Type>();
            Register<MenuViewModel, MenuView>();
            Register<DeviceEnrollmentViewModel, DeviceEnrollmentView>();
            Register<ScanOperationViewModel, ScanOperationView>();
            Register<DeviceEnrollmentExecutionViewModel, DeviceEnrollmentExecutionView>();
            Register<SynchronizationResultViewModel, SynchronizationResultView>();
            Register<SelectQuantitiesViewModel, SelectQuantitiesView>();
            Register<SelectQuantitiesPreparationViewModel, SelectQuantitiesPreparationView>();
            Register<SettingsViewModel, SettingsView>();
            Register<PrinterViewModel, AddEditPrinterView>();
            Register<EventListViewModel, EventListView>();
            Register<EventDetailViewModel, EventDetailView>();
            Register<LabelPrintViewModel, LabelPrintView>();
            Register<AboutViewModel, AboutView>();
            Register<EulaPrivacyPolicyViewModel, EulaPrivacyPolicyView>();
            Register<LogInOutViewModel, LogInOutView>();
            Register<AggregateParentViewModel, AggregateParentView>();
            Register<DynamicPropertiesViewModel, DynamicPropertiesView>();
            Register<PartialDisaggregationViewModel, PartialDisaggregationView>();
            Register<EventTransmissionViewModel, EventTransmissionView>();
        }

        public Xamarin.Forms.Page CurrentPage => Navigation?.NavigationStack.LastOrDefault();

        public Xamarin.Forms.Page FirstPage => Navigation?.NavigationStack.FirstOrDefault();

        /// <summary>
        /// Type of the page just below the top. With a single page the index is -1,
        /// ElementAtOrDefault yields null, and so does this.
        /// </summary>
        private Type previousPageType => Navigation?.NavigationStack.ElementAtOrDefault(Navigation.NavigationStack.Count() - 2)?.GetType();

        private Xamarin.Forms.Page currentModalPage => Navigation?.ModalStack.LastOrDefault();

        /// <summary>
        /// Same as previousPageType, for the modal stack.
        /// </summary>
        public Type previousModalPageType => Navigation?.ModalStack.ElementAtOrDefault(Navigation.ModalStack.Count() - 2)?.GetType();

        public object CurrentViewModel => Navigation?.NavigationStack?.LastOrDefault()?.BindingContext;

        public static void Register<TViewModelType, TPageType>() where TPageType : Xamarin.Forms.Page
        {
            // The indexer overwrites, so registering a view model twice keeps the last page type.
            modelToViewMapping[typeof(TViewModelType)] = typeof(TPageType);
        }

        public static System.Collections.Generic.IEnumerable<Type> ViewModels => modelToViewMapping.Select(p => p.Key);

        public static System.Collections.Generic.IEnumerable<Type> Views => modelToViewMapping.Select(p => p.Value);

        /// <summary>
        /// Must be called with the app's navigation page before any navigation. It supplies the
        /// INavigation used for stack operations and the page whose TransitionType is set before
        /// pushes and pops.
        /// </summary>
        internal void InitializeNavigation(TransitionNavigationPage navigationPage)
        {
            Navigation = navigationPage.Navigation;
            NavigationPage = navigationPage;
        }

        public Xamarin.Forms.Page GetPageByViewModel<T>() where T : IViewModel
        {
            // GetRequiredService throws if T isn't registered. The instance it returns becomes the
            // page's binding context.
            var viewModel = serviceProvider.GetRequiredService<T>();
            return GetPageByViewModel(viewModel);
        }

        public Xamarin.Forms.Page GetPageByViewModel(object viewModel)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException(nameof(viewModel));
            }

            // The lookup uses the view model's runtime type, so a subclass of a registered view
            // model has no page and this throws.
            var page = CreatePageByViewModel(viewModel.GetType()) ?? throw new ArgumentException("No Page registered for the given ViewModel.");
            // A page from the container may already carry a binding context. A disposable one is
            // disposed and cleared before the new view model is attached.
            if (page.BindingContext is IDisposable disposable)
            {
                disposable.Dispose();
                page.BindingContext = null;
            }
            page.BindingContext = viewModel;
            return page;
        }

        public void SetMenuAsRoot()
        {
            // If the menu is already the root, nothing is inserted. Otherwise a new menu page goes
            // beneath the current root, which stays on the stack above it.
            var firstPage = Navigation?.NavigationStack.FirstOrDefault();
            if (firstPage is MenuView)
            {
                return;
            }

            var page = GetPageByViewModel<MenuViewModel>();
            SetPageAsRoot(page, firstPage);
        }

        public void SetEnrollmentAsRoot()
        {
            var firstPage = Navigation?.NavigationStack.FirstOrDefault();
            if (firstPage is DeviceEnrollmentView)
            {
                return;
            }

            var page = GetPageByViewModel<DeviceEnrollmentViewModel>();

            SetPageAsRoot(page, firstPage);
        }

        public void ReinitializeMenu()
        {
            if (Navigation == null)
            {
                return;
            }

            // Drops the current root page whatever its type, then inserts a freshly built menu
            // beneath the page that became first.
            var menuPage = Navigation.NavigationStack.FirstOrDefault();
            Navigation.RemovePage(menuPage);

            var page = GetPageByViewModel<MenuViewModel>();

            var firstPage = Navigation.NavigationStack.FirstOrDefault();
            SetPageAsRoot(page, firstPage);
        }

        public bool IsModalOpen()
        {
            return Navigation?.ModalStack.Any() == true;
        }

        public Xamarin.Forms.Page GetModalPageOpen()
        {
            if (!IsModalOpen())
            {
                return null;
            }

            // FirstOrDefault gives the bottom modal page, the first one pushed, not the top one.
            return Navigation?.ModalStack.FirstOrDefault();
        }

        public async Task Push<T>(TransitionType transition = DefaultTransitionType, Action<T> init = null) where T : class, INotifyPropertyChanged
        {
            // The optional init callback sees the resolved view model before the page is built, so
            // values set there are already in place when it is bound.
            var vm = this.serviceProvider.GetRequiredService<T>();
            init?.Invoke(vm);
            await this.Push(vm, transition);
        }


        public async Task Push<T>(Type pageType, TransitionType transition = DefaultTransitionType) where T : class, INotifyPropertyChanged
        {
            if (Navigation == null)
            {
                return;
            }

            var vm = this.serviceProvider.GetRequiredService<T>();
            // Unlike the other push, the page type is given directly and the mapping table is not
            // consulted.
            var page = (Xamarin.Forms.Page)this.serviceProvider.GetService(pageType);

            if (page == null)
            {
                this.logger.LogDebug("Type {pageType} isn't regitered with DI, calling default ctor2", pageType);
                page = (Xamarin.Forms.Page)Activator.CreateInstance(pageType);
            }

            if (page == null)
            {
                throw new ArgumentException("No Page registered for the given ViewModel.2");
            }
            if (page.BindingContext is IDisposable disposable)
            {
                disposable.Dispose();
                page.BindingContext = null;
            }
            page.BindingContext = vm;

            // A push of the same page type as the last tracked one is ignored, so two pushes of
            // one page type in a row put it on the stack once.
            if (workingPageType == page.GetType())
            {
                return;
            }

            // Recorded before awaiting PushAsync, so a call that arrives during the transition
            // already sees the new type.
            workingPageType = page.GetType();
            if (NavigationPage != null)
            {
                NavigationPage.TransitionType = transition;
            }
            logger.LogInformation("NavigationService:Push {PAGE}", page);
            
            await Navigation.PushAsync(page);
        }

        public async Task Push(object viewModel, TransitionType transitionType = DefaultTransitionType)
        {
            if (Navigation == null)
            {
                return;
            }

            var page = GetPageByViewModel(viewModel);
            if (workingPageType == page.GetType())
            {
                return;
            }
            workingPageType = page.GetType();
            if (NavigationPage != null)
            {
                NavigationPage.TransitionType = transitionType;
            }
            logger.LogInformation("NavigationService:Push {PAGE}", page);
            
            await Navigation.PushAsync(page);
        }

        public async Task PushModal<T>() where T : IViewModel
        {
            if (Navigation == null)
            {
                return;
            }

            var page = GetPageByViewModel<T>();
            if (workingModalPageType == page.GetType())
            {
                return;
            }
            workingModalPageType = page.GetType();
            logger.LogInformation("NavigationService:PushModal {PAGE}", page);
            
            await Navigation.PushModalAsync(page);
        }

        public async Task Pop(TransitionType transitionType = DefaultTransitionType)
        {
            if (Navigation == null)
            {
                return;
            }

            if (NavigationPage != null)
            {
                NavigationPage.TransitionType = transitionType;
            }

            // Pops only when the top page is the one last tracked. After pushing B over A the
            // tracked type is B; this pop sets it to A's type and removes B.
            if (workingPageType != CurrentPage?.GetType())
            {
                return;
            }
            workingPageType = previousPageType;
            logger.LogInformation("NavigationService:Pop to {PAGE}", workingPageType);

            var page = await Navigation.PopAsync();
            // The popped page's view model is detached and disposed once the pop has finished.
            DisposeViewModel(page);
        }

        public async Task PopModal()
        {
            // Same tracking check as Pop, applied to the modal stack.
            if (Navigation == null || workingModalPageType != currentModalPage?.GetType())
            {
                return;
            }
            workingModalPageType = previousModalPageType;
            logger.LogInformation("NavigationService:PopModal to {PAGE}", workingModalPageType);
            
            var page = await Navigation.PopModalAsync();
            // A modal content page that is itself disposable is disposed in addition to its view
            // model.
            if (page is Xamarin.Forms.ContentPage contentPage && contentPage is IDisposable disposable)
            {
                disposable.Dispose();
            }
            DisposeViewModel(page);
        }

        public async Task PopToRoot()
        {
            // Returns when the tracked type already equals the root's type, treating the stack as
            // already at its root.
            if (Navigation == null || workingPageType == FirstPage?.GetType())
            {
                return;
            }
            workingPageType = FirstPage?.GetType();

            if (NavigationPage != null)
            {
                // The transition is fixed here rather than taken from a parameter.
                NavigationPage.TransitionType = TransitionType.SlideFromRight;
            }

            // Copied before popping because afterwards NavigationStack holds only the root. The
            // copy still lists the popped pages for disposal.
            var navigationStackClone = Navigation.NavigationStack.ToList();
            logger.LogInformation("NavigationService:PopToRoot Going back to the root page. Number of pages popped out: {navigationStackCount}", navigationStackClone.Count);
            await Navigation.PopToRootAsync();
            DisposeViewModel(navigationStackClone);
        }

        public async Task<bool> Confirm(string title, string message, string accept, string cancel)
        {
            // Without a page to host the alert, the answer is false.
            if (CurrentPage == null)
            {
                return false;
            }
            // Throws when the scanner provider returns null. Otherwise the scanner is notified
            // before the alert is shown on the top page.
            var scanner = scannerProvider() ?? throw new Exception("No scanner to notify");
            scanner.Notify(ScannerNotificationType.Scanning, ScannerNotifications.None, false);
            return await CurrentPage.DisplayAlert(title, message, accept, cancel);
        }

        public async Task MessageBox(string title, string message, string cancel)
        {
            if (CurrentPage == null)
            {
                return;
            }
            var scanner = scannerProvider() ?? throw new Exception("No scanner to notify");
            scanner.Notify(ScannerNotificationType.Scanning, ScannerNotifications.None, false);
            await CurrentPage.DisplayAlert(title, message, cancel);
        }

        internal void RegisterRefreshTimerCallback(Action action, RefreshPriority priority)
        {
            if (action == null)
            {
                return;
            }
            // Null actions are dropped, and the enum value becomes the integer sort key.
            _refreshTimerCallbacks.Add(new SortedAction { Action = action, Priority = (int)priority });
        }
        public void ExecuteRefreshTimerCallback()
        {
            // Lower priority values run first. OrderBy is stable, so equal priorities keep
            // registration order: A(2), B(0), C(2) run as B, A, C.
            foreach (SortedAction item in _refreshTimerCallbacks.OrderBy(a => a.Priority))
            {
                item.Action?.Invoke();
            }
        }

        /// <summary>
        /// Returns null for an unmapped view model type. A mapped page type that isn't registered
        /// with the container is created through its parameterless constructor.
        /// </summary>
        private Xamarin.Forms.Page CreatePageByViewModel(Type viewModelType)
        {
            if (modelToViewMapping.TryGetValue(viewModelType, out var type))
            {
                var pageDi = (Xamarin.Forms.Page)serviceProvider.GetService(type);
                if (pageDi != null)
                {
                    return pageDi;
                }
                else
                {
                    this.logger.LogDebug("Type {pageType} isn't regitered with DI, calling default ctor", type);
                    return (Xamarin.Forms.Page)Activator.CreateInstance(type);
                }
            }

            return null;
        }

        private void SetPageAsRoot(Xamarin.Forms.Page newPage, Xamarin.Forms.Page firstPage)
        {
            // A NavigationPage is rejected before insertion.
            if (newPage is Xamarin.Forms.NavigationPage)
            {
                throw new ArgumentException("Can not insert new NavigationPage as a root object. NavigationPage can only set to the MainPage in App.xaml.cs");
            }

            // Does nothing while navigation is not initialized.
            Navigation?.InsertPageBefore(newPage, firstPage);
        }

        private void DisposeViewModel(Xamarin.Forms.BindableObject currentPage)
        {
            if (currentPage == null)
            {
                return;
            }
            var viewModel = currentPage.BindingContext;
            // The binding context is cleared before disposal, so the page no longer binds to a
            // disposed view model.
            currentPage.BindingContext = null;
            (viewModel as IDisposable)?.Dispose();
        }

        private void DisposeViewModel(System.Collections.Generic.IReadOnlyList<Xamarin.Forms.Page> listOfPages)
        {
            if (Navigation == null)
            {
                return;
            }
            // The current root is excluded so that its view model survives a pop to root. Every
            // other page in the list has its view model disposed.
            var rootPage = Navigation.NavigationStack.Take(1);
            var pagesToBeDisposed = listOfPages.Except(rootPage);
            foreach (var page in pagesToBeDisposed)
            {
                DisposeViewModel(page);
            }
        }
    }
}

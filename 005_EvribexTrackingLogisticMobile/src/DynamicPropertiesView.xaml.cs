/*
 * Shows a form of dynamic input fields split into categories, with a row of bullets for switching
 * between categories. When the binding context becomes a DynamicPropertiesViewModel, the page
 * subscribes to its category status events. It builds the current category's input views and one
 * bullet per category, and carouselViewPages maps each bullet's Id to its category index. Tapping
 * a bullet sets the view model's CurrenCategoryIndex and renders that category. Going back either
 * cancels the operation at once or asks for confirmation first, and a null binding context tears
 * down the bullets and the built layouts.
 */
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Helpers;
using Evribex.Tracking.Logistic.Mobile.UI;
using Evribex.Tracking.Logistic.Mobile.Views;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;


namespace Evribex.Tracking.Logistic.Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DynamicPropertiesView : BaseContentPage
    {
        /// <summary>
        /// Resolved once in the constructor and used by every handler that catches an exception.
        /// </summary>
        private readonly ILogger logger;
        /// <summary>
        /// Key is a bullet's Id as a string, value is its category index; entries are added in
        /// CreateCarouselButton and removed in DeleteCarouselButtons.
        /// </summary>
        readonly Dictionary<string, int> carouselViewPages = new Dictionary<string, int>();
        /// <summary>
        /// Index of the active bullet, also used directly as a child index into CarouselButtonList,
        /// so the list must hold only bullets in category order.
        /// </summary>
        private int _selectedImageIndex = 0;
        /// <summary>
        /// Last view model bound to the page, kept so its event can be unsubscribed and a switch to
        /// a different view model can be detected.
        /// </summary>
        private DynamicPropertiesViewModel prevContext = null;
        /// <summary>
        /// One StackLayout per category at the same index as the category; null until the first
        /// render and set back to null by ResetDynamicContent.
        /// </summary>
        private ObservableCollection<StackLayout> _dynamicPropertiesStackLayout;
        /// <summary>
        /// Set while OnBack is awaiting dialogs or navigation, so a second back press returns at
        /// once instead of cancelling twice.
        /// </summary>
        private bool onBacking = false;
        public DynamicPropertiesView():base()
        {		
            InitializeComponent();
            logger = DependencyService.Resolve<ILogger<DynamicPropertiesView>>();
            // Keeps the page content inside the iOS safe area insets.
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }

        protected override GoBackBehaviour GoBackBehaviour
        {
            get { return GoBackBehaviour.EditableEntry; }
        }

        /// <summary>
        /// Rebuilds the bullet row from scratch, one bullet per category whose completed state
        /// comes from the category's IsValid, and resets the selection to the first category.
        /// </summary>
        private void RenderCarouselLikeButtons(DynamicPropertiesViewModel bindingContext)
        {
            if (bindingContext == null || bindingContext.Categories == null)
            {
                return;
            }

            // Old bullets are unsubscribed and their map entries removed first, so no stale tap
            // handler or index mapping survives the rebuild.
            DeleteCarouselButtons();
            _selectedImageIndex = 0;

            for (int i = 0; i < bindingContext.Categories.Count; i++)
            {
                var button = this.CreateCarouselButton(bindingContext.Categories[i].IsValid, i);
                this.CarouselButtonList.Children.Add(button);
            }
        }

        private Controls.DynamicProperties.CarouselBullet CreateCarouselButton(bool completed, int index)
        {
            Controls.DynamicProperties.CarouselBullet button = new Controls.DynamicProperties.CarouselBullet(completed);
            button.Tapped += OnCarouselImageTapped;

            // Element Ids differ per bullet instance; Dictionary.Add throws if the key is already
            // present.
            carouselViewPages.Add(button.Id.ToString(), index);

            return button;
        }

        private void DeleteCarouselButtons()
        {
            if (CarouselButtonList.Children.Count > 0)
            {
                // Handlers are detached before the children are cleared, so removed bullets can no
                // longer reach OnCarouselImageTapped.
                foreach (var child in CarouselButtonList.Children)
                {
                    if (child is Controls.DynamicProperties.CarouselBullet)
                    {
                        Controls.DynamicProperties.CarouselBullet carouselItem = (Controls.DynamicProperties.CarouselBullet)child;

                        carouselItem.Tapped -= OnCarouselImageTapped;

                        carouselViewPages.Remove(carouselItem.Id.ToString());
                    }
                }
                // Cleared after the loop, because changing the collection while enumerating it
                // throws.
                CarouselButtonList.Children.Clear();
            }
        }

        /// <summary>
        /// Updates one bullet when a category's status changes, using e.CategoryIndex as the child
        /// index; the Any check skips updates before any bullets exist.
        /// </summary>
        private void OnCategoryStatusChangedEventHandler(object sender, CategoryStatusEventArgs e)
        {
            if (CarouselButtonList.Children.Any())
            {
                var bullet = CarouselButtonList.Children[e.CategoryIndex] as Controls.DynamicProperties.CarouselBullet;
                if (bullet != null)
                {
                    bullet.Completed = e.Complete;
                    // Keeps the bullet highlighted only if it is the one currently selected.
                    bullet.IsActive = _selectedImageIndex == e.CategoryIndex;
                }
            }
        }

        /// <summary>
        /// Handles back navigation for the form; every path clears onBacking in the finally block,
        /// including early returns and exceptions.
        /// </summary>
        public override async Task<bool> OnBack()
        {
            if (onBacking)
            {
                return true;
            }
            onBacking = true;
            try
            {
                object uncast = BindingContext;
                DynamicPropertiesViewModel bindingCtx = uncast as DynamicPropertiesViewModel;
                if (bindingCtx == null)
                {
                    return await base.OnBack();
                }

                INavigationService navigationService = DependencyService.Resolve<INavigationService>();

                // With no successful scan and a scan mode that is not product selection, the
                // operation is cancelled without asking: the scan is reset, the transaction rolled
                // back, the operation type cleared, and negative feedback sent.
                if (!App.Current.Context.CodeWasSuccessfullyScanned && !bindingCtx.ScanMode.IsProductSelectionOperation())
                {
                    // Falls back to "UNDEFINED" when there is no working document.
                    var uuid = App.Current.Context.WorkingDocument?.DocumentNumber ?? "UNDEFINED";

                    App.Current.Context.ResetScanOperation();
                    bindingCtx.OperationContext.RollbackTransaction();

                    App.Current.Context.SetOperationType(OperationType.None);

                    var result = await AppLink.SendApplicationFeedback(bindingCtx.OperationContext.AppLinkCallback, bindingCtx.ScanMode, uuid, false);
                    // A failed feedback call only shows an error dialog; the context is still
                    // cleared and navigation still happens.
                    if (!result)
                    {
                        await navigationService.MessageBox(Evribex.Tracking.Logistic.Mobile.Properties.Resources.MessageBox_ErrorTitle, Evribex.Tracking.Logistic.Mobile.Properties.Resources.AppToApp_CommunicationError, Evribex.Tracking.Logistic.Mobile.Properties.Resources.Button_Close);
                    }

                    bindingCtx.OperationContext.ClearContext();

                    return await base.OnBack();
                }

                // Other operation types ask for confirmation before the same cancel sequence.
                // Label template and mobile print operations are closed through the view model's
                // helper instead.
                if (App.Current.Context.CurrentOperationType != OperationType.LabelTemplate &&
                    App.Current.Context.CurrentOperationType != OperationType.MobilePrint)
                {
                    bool confirm = await navigationService.Confirm(Evribex.Tracking.Logistic.Mobile.Properties.Resources.MessageBox_ConfirmationTitle, string.Format(Evribex.Tracking.Logistic.Mobile.Properties.Resources.DynamicProperty_CancelConfirmationBody, ResourceHelper.GetModeFromResources(bindingCtx.ScanMode)), Evribex.Tracking.Logistic.Mobile.Properties.Resources.Yes, Evribex.Tracking.Logistic.Mobile.Properties.Resources.No);
                    // If the user declines, nothing is changed and the page stays open.
                    if (confirm)
                    {
                        var uuid = App.Current.Context.WorkingDocument?.DocumentNumber ?? "UNDEFINED";

                        App.Current.Context.ResetScanOperation();
                        bindingCtx.OperationContext.RollbackTransaction();

                        App.Current.Context.SetOperationType(OperationType.None);

                        var result = await AppLink.SendApplicationFeedback(bindingCtx.OperationContext.AppLinkCallback, bindingCtx.ScanMode, uuid, false);
                        if (!result)
                        {
                            await navigationService.MessageBox(Evribex.Tracking.Logistic.Mobile.Properties.Resources.MessageBox_ErrorTitle, Evribex.Tracking.Logistic.Mobile.Properties.Resources.AppToApp_CommunicationError, Evribex.Tracking.Logistic.Mobile.Properties.Resources.Button_Close);
                        }

                        bindingCtx.OperationContext.ClearContext();

                        // Pops to the main menu with a transition rather than calling base.OnBack.
                        await navigationService.Pop(TransitionType.DynamicPropertiesAndMainMenu);
                    }
                }
                else
                {
                    await DynamicPropertiesViewModel.CloseLabelTemplatePreparationScreen(App.Current.Context, navigationService);
                }

                return true;
            }
            finally
            {
                onBacking = false;
            }
        }
        /// <summary>
        /// Any scroll of the form hides an open suggestion list.
        /// </summary>
        void OnDynamicPropertiesCanvasScrolled(object sender, ScrolledEventArgs e)
        {
            DynamicPropertiesViewModel bindingCtx = BindingContext as DynamicPropertiesViewModel;
            if (bindingCtx != null && bindingCtx.SuggestionVisible)
            {
                bindingCtx.SuggestionVisible = false;
            }
        }

        /// <summary>
        /// Wires the page to its view model. The old subscription is always removed first, so
        /// rebinding the same view model does not attach the handler twice.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
                        
            if (prevContext != null)
            {
                prevContext.OnCategoryStatusChangedEventHandler -= OnCategoryStatusChangedEventHandler;
                // Built layouts are discarded only when the view model actually changed; rebinding
                // the same instance keeps the views already built.
                if (!ReferenceEquals(prevContext, BindingContext))
                {
                    ResetDynamicContent();
                }
            }

            var bindingCtx = BindingContext as DynamicPropertiesViewModel;
            if (bindingCtx != null)
            {
                bindingCtx.OnCategoryStatusChangedEventHandler += OnCategoryStatusChangedEventHandler;

                NextButton.Text = bindingCtx.ScanMode.IsOneClickOperation() ? Evribex.Tracking.Logistic.Mobile.Properties.Resources.Button_Confirm : Evribex.Tracking.Logistic.Mobile.Properties.Resources.Button_Next;
                NextButton.Text = bindingCtx.ScanMode.IsOneClickOperation() ? Evribex.Tracking.Logistic.Mobile.Properties.Resources.Button_Confirm : Evribex.Tracking.Logistic.Mobile.Properties.Resources.Button_Next;

                // Rendering happens only for a valid view model, in this order: the current
                // category's inputs, then the bullets, then LoadOperationData. Errors are logged
                // and swallowed so the ScrollView and prevContext assignments below still run.
                try
                {
                    if (bindingCtx.IsValid)
                    {
                        RenderTableViewItems(bindingCtx);

                        RenderCarouselLikeButtons(bindingCtx);

                        bindingCtx.LoadOperationData();
                    }
                }
                catch (Exception e)
                {
                    logger.LogError(e, "DynamicPropertiesView:OnViewReady Error on render view");
                }
                
                // Gives the view model access to the form's scroll view.
                bindingCtx.ScrollView = DynamicPropertiesCanvas;

                prevContext = bindingCtx;
            }
            
            // A null context resets the previous view model's operation data, removes bullets and
            // layouts, and detaches the scroll view.
            if (BindingContext == null)
            {
                if (prevContext != null)
                {
                    prevContext.ResetOperationData();

                    DeleteCarouselButtons();
                    ResetDynamicContent();
                        
                    prevContext.ScrollView = null;
                }
                prevContext = null;
            }
        }

        /// <summary>
        /// Sets each input view's BindingContext to null before clearing, so the views drop their
        /// input view models. Nulling the collection makes the next render build a fresh layout per
        /// category.
        /// </summary>
        private void ResetDynamicContent()
        {
            if (_dynamicPropertiesStackLayout != null)
            {
                foreach (var stackLayout in _dynamicPropertiesStackLayout)
                {
                    if (stackLayout.Children != null)
                    { 
                        foreach (Xamarin.Forms.View child in stackLayout.Children)
                        {
                            child.BindingContext = null;
                        }
                        stackLayout.Children.Clear();
                    }
                }
                    
                _dynamicPropertiesStackLayout.Clear();
            }
                
            _dynamicPropertiesStackLayout = null;
        }
        
        /// <summary>
        /// Focuses the field before starting the scan, so the scan works on the tapped field.
        /// </summary>
        public void OnScanFieldTapped(Input input)
        {
            if (BindingContext is DynamicPropertiesViewModel viewModel)
            {
                viewModel.FocusField(input);
                viewModel.StartFieldScan();
            }
   
        }
        
        internal void OnFieldFocus(Input input)
        {
            if (BindingContext is DynamicPropertiesViewModel viewModel)
            {
                viewModel.FocusField(input);
            }
        }

        public void OnFieldUnfocus()
        {
            if (BindingContext is DynamicPropertiesViewModel viewModel)
            {
                viewModel.UnfocusField();
            }
        }

        /// <summary>
        /// Passes the tapped suggestion to the view model; an item that is not an Option sets
        /// SelectedOptionItem to null. Exceptions are logged and rethrown.
        /// </summary>
        public void OnSuggestionItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                var viewModel = BindingContext as DynamicPropertiesViewModel;

                if (viewModel == null)
                {
                    return;
                }

                viewModel.SelectedOptionItem = e.Item as Option;
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "DynamicPropertiesView:OnSuggestionItemSelected");

                throw;
            }
        }

        /// <summary>
        /// Shows the current category. The per-category layout list is created on first use, and
        /// each layout is filled with input views only the first time its category is shown.
        /// </summary>
        private void RenderTableViewItems(DynamicPropertiesViewModel bindingContext)
        {
            try
            {
                if (_dynamicPropertiesStackLayout == null)
                {
                    _dynamicPropertiesStackLayout = new ObservableCollection<StackLayout>();
                    if (bindingContext.Categories != null)
                    {
                        foreach (var cat in bindingContext.Categories)
                        {
                            _dynamicPropertiesStackLayout.Add(new StackLayout(){VerticalOptions = LayoutOptions.FillAndExpand});
                        }
                    }
                }

                // Reads CurrenCategoryIndex, so callers must set that index before calling this
                // method.
                var categoryLayout = _dynamicPropertiesStackLayout[bindingContext.CurrenCategoryIndex];

                if (bindingContext.CurrentCategory == null) return;

                CategoryName.Text = bindingContext.CurrentCategory?.category;

                // True when the layout has no children yet, meaning its inputs still have to be
                // built; on later visits the existing views are reused.
                bool categoryLoaded = categoryLayout.Children != null && !categoryLayout.Children.Any();
                
                if (categoryLoaded)
                {
                    foreach (var input in bindingContext.CurrentCategory.GetRenderableInputs())
                    {
                        input.ScanButtonVisible = bindingContext.ScanButtonEnabled;
                        // int.MaxValue is treated as unset: an input with key "document" gets 50
                        // and any other input gets 32767, while an explicit value such as 20 is
                        // kept.
                        input.MaxLength = input.MaxLength != int.MaxValue ? input.MaxLength : (input.Key == "document" ? 50 : 32767);

                        Xamarin.Forms.View view = null;
                        // Chooses the view by the input view model's runtime type; a type with no
                        // case leaves view null and the input is skipped. Autocomplete views also
                        // receive the page's view model.
                        switch (input)
                        {
                            case InputAutoCompleteViewModel inputAutoComplete:
                                var CurrentView = new InputAutoCompleteView { BindingContext = input };
                                CurrentView.SetDynamicPropertiesBindingContent((DynamicPropertiesViewModel)BindingContext);
                                view = CurrentView;
                                break;
                            case InputEntryViewModel _:
                                view = new InputEntryView { BindingContext = input };
                                break;
                            case InputSwitchViewModel _:
                                view = new InputSwitchView { BindingContext = input };
                                break;
                            case InputParagraphViewModel _:
                                view = new InputParagraphView { BindingContext = input };
                                break;
                            case InputDateViewModel _:
                                view = new InputDateView { BindingContext = input };
                                break;
                            case InputTimeViewModel _:
                                view = new InputTimeView { BindingContext = input };
                                break;
                            case InputDateTimeViewModel _:
                                view = new InputDateTimeView { BindingContext = input };
                                break;
                            case InputLabelViewModel _:
                                view = new InputLabelView { BindingContext = input };
                                break;
                            case InputEditorViewModel _:
                                view = new InputEditorView { BindingContext = input };
                                break;
                        }

                        if (view != null)
                        {
                            // Gives each input view an automation id built from the input key.
                            view.AutomationId = $"briveria#{input.Key}";

                            categoryLayout.Children.Add(view);
                        }
                    }
                }

                // Replaces the canvas content with the selected category's layout.
                DynamicPropertiesCanvas.Content = categoryLayout;

                // Only on a revisit, each visible autocomplete input's PayloadValue is assigned to
                // itself.
                if (!categoryLoaded)
                {
                    foreach (var input in bindingContext.CurrentCategory.GetRenderableInputs().Where(x=>x.Visible && x is InputAutoCompleteViewModel))
                    {
                        input.PayloadValue = input.PayloadValue;
                    }
                }
            }
            catch (Exception e)
            {
                logger.LogError(e, "DynamicPropertiesView:RenderTableViewItems");

                throw;
            }
        }

        /// <summary>
        /// Switches to the category of the tapped bullet. A bullet Id missing from the map is
        /// logged and ignored, and other exceptions are logged and rethrown.
        /// </summary>
        void OnCarouselImageTapped(object sender, EventArgs args)
        {
            try
            {
                var button = (Controls.DynamicProperties.CarouselBullet)sender;

                if (button == null)
                {
                    return;
                }

                var bnd = (DynamicPropertiesViewModel)BindingContext;

                if (bnd == null || bnd.Categories == null)
                {
                    return;
                }
                
                bnd.SuggestionVisible = false;

                string id = button.Id.ToString();
                int index;
                try
                {
                    index = carouselViewPages[id];
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "DynamicPropertiesView:OnCarouselImageTapped");
                    return;
                }

                // Example: with bullet 0 active, tapping bullet 2 sets prev to 0 and the index to
                // 2. Bullet 0 becomes inactive and bullet 2 active, each with its category's
                // IsValid, then category 2 is rendered.
                int prev = _selectedImageIndex;

                _selectedImageIndex = index;

                // Set before RenderTableViewItems, which reads this index to choose the layout.
                bnd.CurrenCategoryIndex = index;

                var prevButton = CarouselButtonList.Children[prev] as Controls.DynamicProperties.CarouselBullet;
                if (prevButton != null)
                {
                    var isValid = bnd.Categories[prev].IsValid;
                    prevButton.IsActive = false;
                    prevButton.Completed = isValid;
                }

                var activeButton = CarouselButtonList.Children[_selectedImageIndex] as Controls.DynamicProperties.CarouselBullet;
                if (activeButton != null)
                {
                    var isValid = bnd.Categories[_selectedImageIndex].IsValid;
                    activeButton.IsActive = true;
                    activeButton.Completed = isValid;
                }
                
                RenderTableViewItems(bnd);
            }
            catch (Exception e)
            {
                logger.LogError(e, "DynamicPropertiesView:OnCarouselImageTapped");

                throw;
            }
        }

        /// <summary>
        /// Clears the ListView selection after each tap so no row stays selected.
        /// </summary>
        void OnItemTapped(System.Object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            if (e.Item == null)
            {
                return;
            }
            ((Xamarin.Forms.ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// Loads more suggestions as the list scrolls. It runs only when nothing is loading, the
        /// autocomplete loads on demand, there are more than 10 suggestions, more data remains, and
        /// the row appearing is the last one. For example, the 25th of 25 rows appearing triggers a
        /// load, but a list of 8 never does.
        /// </summary>
        void OnItemAppearing(object Sender, ItemVisibilityEventArgs e)
        {
            try
            {
                var viewModel = (DynamicPropertiesViewModel)BindingContext;

                if (viewModel == null)
                {
                    return;
                }

                if (!viewModel.IsLoading && viewModel.IsAutoCompleteControlLoadOnDemand && viewModel.SuggestionItems?.Count() > 10)
                {
                    if (e.Item is Option option && option == viewModel.SuggestionItems.Last() && viewModel.IsMoreDataToLoad)
                    {
                        viewModel.DoLoadMoreCommand();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors here are logged but not rethrown.
                logger.LogError(ex, "DynamicPropertiesView:OnItemAppearing");
            }
        }
    }
}

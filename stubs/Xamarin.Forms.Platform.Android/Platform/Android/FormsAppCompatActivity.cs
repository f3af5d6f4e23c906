// Stand-in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity: the activity that hosts a Forms application.
using System.Linq;
using System.Reflection;
using Android.App;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        /// <summary>
        /// Makes the application the current one, starts it and shows its main page.
        /// </summary>
        protected void LoadApplication(Application application)
        {
            Application.SetCurrentApplication(application);
            application.PropertyChanging += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    application.MainPage?.SendDisappearing();
            };
            application.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    Show(application.MainPage);
            };
            application.ModalPushed += (s, e) =>
            {
                Hide(Below(application, 1));
                Show(e.Modal);
            };
            application.DescendantAdded += (s, e) =>
            {
                if (e.Element is Page page)
                    Attach(page);
                // A view that hosts a native view (its ScannerLayout, where the camera preview is drawn) gets the
                // native layout its renderer makes.
                else if (e.Element.GetType().GetProperty("ScannerLayout") is { } layout && layout.GetValue(e.Element) == null)
                    layout.SetValue(e.Element, new global::Android.Views.ViewGroup());
            };
            application.ModalPopped += (s, e) =>
            {
                e.Modal.SendDisappearing();
                Show(Below(application, 0));
            };
            application.SendStart();
            Show(application.MainPage);
        }

        /// <summary>
        /// What the renderers do when a page comes on screen: it appears, and its navigation tells the pages it
        /// shows and hides.
        /// </summary>
        /// <summary>
        /// A page gets its renderer: from then on it can show alerts.
        /// </summary>
        private static void Attach(Page page) =>
            typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(page, true);

        private static void Show(Page page)
        {
            if (page != null)
                Attach(page);
            foreach (Page shown in (page as NavigationPage)?.Navigation.NavigationStack ?? new Page[0])
                Attach(shown);
            if (page is NavigationPage navigation && !navigation.IsSet(WatchedProperty))
            {
                navigation.SetValue(WatchedProperty, true);
                navigation.Pushed += (s, e) =>
                {
                    Attach(e.Page);
                    navigation.Navigation.NavigationStack.Reverse().Skip(1).FirstOrDefault()?.SendDisappearing();
                    e.Page.SendAppearing();
                };
                navigation.Popped += (s, e) =>
                {
                    e.Page.SendDisappearing();
                    navigation.CurrentPage?.SendAppearing();
                };
                navigation.PoppedToRoot += (s, e) =>
                {
                    (e as PoppedToRootEventArgs)?.PoppedPages.LastOrDefault()?.SendDisappearing();
                    navigation.CurrentPage?.SendAppearing();
                };
            }
            page?.SendAppearing();
        }

        private static void Hide(Page page) => page?.SendDisappearing();

        /// <summary>
        /// The page shown under the top modals: the main page, or the modal at that depth.
        /// </summary>
        private static Page Below(Application application, int depth)
        {
            var modals = application.MainPage?.Navigation.ModalStack;
            return modals == null || modals.Count <= depth ? application.MainPage : modals[modals.Count - 1 - depth];
        }

        private static readonly BindableProperty WatchedProperty = BindableProperty.CreateAttached("Watched", typeof(bool), typeof(FormsAppCompatActivity), false);
    }
}

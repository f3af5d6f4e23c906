// Stand-in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity: the activity that hosts a Forms application.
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
            application.SendStart();
            application.MainPage?.SendAppearing();
        }
    }
}

// Stand-in for Mono.Android's Android.App.Activity: a screen of the app, created and started by the host.
using Android.Content;
using Android.OS;

namespace Android.App
{
    public class Activity : Context
    {
        public Android.Views.Window Window { get; } = new Android.Views.Window();

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        /// <summary>
        /// What the system does to start the activity: calls OnCreate.
        /// </summary>
        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);

        /// <summary>
        /// Raised when the activity opens another screen (a system settings page, the store) and when it finishes.
        /// </summary>
        public static event System.EventHandler<Intent> ActivityStarted;

        public static event System.EventHandler Finished;

        public void StartActivity(Intent intent) => ActivityStarted?.Invoke(this, intent);

        public void FinishAffinity() => Finished?.Invoke(this, System.EventArgs.Empty);
    }

    /// <summary>
    /// Marks an activity and how the launcher shows it.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class)]
    public sealed class ActivityAttribute : System.Attribute
    {
        public string Label { get; set; }

        public bool MainLauncher { get; set; }
    }
}

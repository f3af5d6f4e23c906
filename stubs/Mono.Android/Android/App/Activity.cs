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
    }
}

// Stand-in for Plugin.CurrentActivity: the activity on screen and the app's context, which the host sets.
using Android.App;
using Android.Content;

namespace Plugin.CurrentActivity
{
    public class CrossCurrentActivity
    {
        public static CrossCurrentActivity Current { get; } = new CrossCurrentActivity();

        public Activity Activity { get; set; }

        public Context AppContext => Application.Context;
    }
}

// Stand-in for Mono.Android's Android.App.Application: the app's context, which the host sets when it starts.
using Android.Content;

namespace Android.App
{
    public class Application : Context
    {
        public static Context Context { get; set; } = new Application();
    }
}

// Stand-in for Mono.Android's Android.Content.Context: the app's environment on this machine.
namespace Android.Content
{
    public abstract class Context
    {
    }
}

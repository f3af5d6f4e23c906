// Stand-in for Mono.Android's Android.OS.Bundle: the saved state handed to an activity (none on this machine).
namespace Android.OS
{
    public class Bundle
    {
    }
}

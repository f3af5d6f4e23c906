// Stand-in for Mono.Android's Android.Runtime.ResourceIdManager: the resource ids are the ones the designers hold.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}

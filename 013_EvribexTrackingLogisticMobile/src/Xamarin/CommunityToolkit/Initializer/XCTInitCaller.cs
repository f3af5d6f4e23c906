/*
 * Exposes CallInit, which runs Helpers.XCT.Init on each call.
 */
namespace Xamarin.CommunityToolkit.Initializer
{
    internal sealed class XCTInitCaller
    {
        public void CallInit()
        {
            Helpers.XCT.Init();
        }
    }
}

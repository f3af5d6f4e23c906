namespace Xamarin.CommunityToolkit.Initializer
{
    internal sealed class XCTInitCaller
    {
        /// <summary>
        /// Only the call matters; the class exists so the linker keeps the toolkit assembly and
        /// runs its initialisation.
        /// </summary>
        public void CallInit()
        {
            // https://github.com/xamarin/XamarinCommunityToolkit/issues/1004
            // This line forces the Linker to probe the XCT project and initializes itself. 
            Helpers.XCT.Init();
        }
    }

}

// Stand-in for Xamarin.CommunityToolkit: its init call and toasts, which are written to the console.
using System;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        public static void Init()
        {
        }
    }
}

namespace Xamarin.CommunityToolkit.UI.Views.Options
{
    public class MessageOptions
    {
        public string Message { get; set; }
    }

    public class ToastOptions
    {
        public MessageOptions MessageOptions { get; set; } = new MessageOptions();

        public Color BackgroundColor { get; set; } = Color.Default;

        public TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(3);
    }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    public static class NavigableElementExtensions
    {
        /// <summary>
        /// Shows the message for its duration.
        /// </summary>
        public static Task DisplayToastAsync(this VisualElement element, ToastOptions options)
        {
            Console.WriteLine($"[toast] {options.MessageOptions?.Message}");
            return Task.Delay(options.Duration);
        }
    }
}

// Stand-in for Sentry.Xamarin: configured, it sends nothing.
using System;

namespace Sentry
{
    public class SentryXamarinOptions : SentryOptions
    {
        public bool XamarinFormsIntegration { get; private set; }

        public void AddXamarinFormsIntegration() => XamarinFormsIntegration = true;
    }

    public static class SentryXamarin
    {
        /// <summary>
        /// The options are filled but never used. Sentry.Xamarin starts the SDK with them.
        /// </summary>
        public static void Init(Action<SentryXamarinOptions> configure) => configure?.Invoke(new SentryXamarinOptions());
    }
}

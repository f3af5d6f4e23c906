// Stand-in for Sentry.Serilog: the Serilog sink for Sentry; configured, it sends nothing.
using System;
using Sentry;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Sentry.Serilog
{
    public class SentrySerilogOptions : SentryOptions
    {
        public LogEventLevel MinimumBreadcrumbLevel { get; set; } = LogEventLevel.Information;

        public LogEventLevel MinimumEventLevel { get; set; } = LogEventLevel.Error;
    }
}

namespace Serilog
{
    public static class SentrySinkExtensions
    {
        public static LoggerConfiguration Sentry(this LoggerSinkConfiguration sinkConfiguration, Action<global::Sentry.Serilog.SentrySerilogOptions> configure)
        {
            var options = new global::Sentry.Serilog.SentrySerilogOptions();
            configure?.Invoke(options);
            // No SDK is started here, even with a Dsn set. Sentry's sink starts the SDK from these
            // options.
            return sinkConfiguration.Sink(new Dropped(), options.MinimumBreadcrumbLevel);
        }

        private sealed class Dropped : ILogEventSink
        {
            public void Emit(LogEvent logEvent)
            {
            }
        }
    }
}

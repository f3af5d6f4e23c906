// Stand-in for the AppCenter sink for Serilog: configured, it sends nothing.
using System;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Serilog.Sink.AppCenter
{
    public enum AppCenterTarget
    {
        Analytics,
        Crashes
    }

    public static class AppCenterSinkExtensions
    {
        public static LoggerConfiguration AppCenterSink(this LoggerSinkConfiguration sinkConfiguration, IFormatProvider formatProvider,
            LogEventLevel restrictedToMinimumLevel, AppCenterTarget target) =>
            sinkConfiguration.Sink(new Dropped(), restrictedToMinimumLevel);

        private sealed class Dropped : ILogEventSink
        {
            public void Emit(LogEvent logEvent)
            {
            }
        }
    }
}

using System;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Evribex.Tracking.Logistic.Mobile.Common.Services;

/// <summary>
/// Log properties whose value is read when each event is written.
/// </summary>
public static class LoggerEnrichmentExtensions
{
    /// <summary>
    /// Adds the property to the events of <paramref name="minLevel"/> and above, reading its value
    /// for each event.
    /// </summary>
    public static LoggerConfiguration WithDynamicProperty(this LoggerEnrichmentConfiguration enrich, string name, Func<object> value, LogEventLevel minLevel = LogEventLevel.Verbose)
        => enrich.With(new DynamicPropertyEnricher(name, value, minLevel));

    private sealed class DynamicPropertyEnricher : ILogEventEnricher
    {
        private readonly string name;
        private readonly Func<object> value;
        private readonly LogEventLevel minLevel;

        public DynamicPropertyEnricher(string name, Func<object> value, LogEventLevel minLevel)
        {
            this.name = name;
            this.value = value;
            this.minLevel = minLevel;
        }

        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            if (logEvent.Level >= minLevel)
            {
                logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty(name, value()));
            }
        }
    }
}

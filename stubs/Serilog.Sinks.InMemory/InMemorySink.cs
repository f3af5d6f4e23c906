// Stand-in for Serilog.Sinks.InMemory: a sink that keeps the events written to it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Serilog.Core;
using Serilog.Events;

namespace Serilog.Sinks.InMemory
{
    public class InMemorySink : ILogEventSink, IDisposable
    {
        private ConcurrentQueue<LogEvent> events = new ConcurrentQueue<LogEvent>();

        /// <summary>
        /// This instance is shared by the whole process. The library keeps Instance per async
        /// context.
        /// </summary>
        public static InMemorySink Instance { get; } = new InMemorySink();

        public IEnumerable<LogEvent> LogEvents => events.ToArray();

        public void Emit(LogEvent logEvent) => events.Enqueue(logEvent);

        public void Dispose() => events = new ConcurrentQueue<LogEvent>();
    }
}

/*
 * Holds one validation message with its text, id, namespace, type, format arguments and timestamp.
 * The arguments are untyped objects.
 */
using System;
using System.Collections.Generic;

namespace Evribex.Tracking.Repository.Transmission.Messages.Vault
{
    public class ValidationUserMessage
    {
        public string? Message { get; set; }
        public int? MessageId { get; set; }
        public string? MessageNamespace { get; set; }
        public string? MessageType { get; set; }
        public IList<object>? SerializableFormatArguments { get; set; }
        public DateTime? TimeStamp { get; set; }
    }
}

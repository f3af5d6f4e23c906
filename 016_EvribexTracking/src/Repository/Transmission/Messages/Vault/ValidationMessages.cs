/*
 * Sorts validation user messages into five lists: errors, non-blocking errors, warnings, info and
 * actions. Each list may be null.
 */
using System.Collections.Generic;

namespace Evribex.Tracking.Repository.Transmission.Messages.Vault
{
    public class ValidationMessages
    {
        public IList<ValidationUserMessage>? ErrorMessages { get; set; }
        public IList<ValidationUserMessage>? NonBlockingErrorMessages { get; set; }
        public IList<ValidationUserMessage>? WarningMessages { get; set; }
        public IList<ValidationUserMessage>? InfoMessages { get; set; }
        public IList<ValidationUserMessage>? ActionMessages { get; set; }
    }
}

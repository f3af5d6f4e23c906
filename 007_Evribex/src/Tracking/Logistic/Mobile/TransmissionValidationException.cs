/*
 * Exception for a failed transmission validation, carrying a numeric message code alongside the
 * text.
 */
using System;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class TransmissionValidationException : Exception
    {
        public int MessageCode { get; }

        public TransmissionValidationException(int messageCode, string message) : base(message)
        {
            this.MessageCode = messageCode;
        }
    }
}

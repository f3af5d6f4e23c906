/*
 * Exception for failed exchanges with the backend, optionally carrying the HTTP status code.
 */
using System;
using System.Net;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class CommunicationException : Exception
    {
        private const string innerExceptionMessage = "Error communicating with the Backend";
        /// <summary>
        /// Null unless it is set directly or passed to the message-and-status constructor.
        /// </summary>
        public HttpStatusCode? StatusCode { get; set; }

        public CommunicationException()
        {
        }

        public CommunicationException(string message) : base(message)
        {
        }

        public CommunicationException(string message, HttpStatusCode statusCode) : base(message)
        {
            StatusCode = statusCode;
        }

        public CommunicationException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Wraps the inner exception under a fixed message, with no status code.
        /// </summary>
        public CommunicationException(Exception inner) :
            base(innerExceptionMessage, inner)
        {

        }
    }
}

/*
 * Exception for enrollment failures, carrying a string error code that names the reason.
 */
using System;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class EnrollmentException : Exception
    {
        /// <summary>
        /// Known values for ErrorCode. Note that InvalidToken holds the value "DeviceNotFound".
        /// </summary>
        public const string InvalidActivationCode = "InvalidActivationCode";
        public const string InvalidToken = "DeviceNotFound";
        public const string EnrollmentNotAllowedInSubscription = "EnrollmentNotAllowedInSubscription";
        public const string MaxDeviceQuotaReached = "MaxDeviceQuotaReached";
        public const string CertificateError = "CertificatePinningError";

        private const string innerExceptionMessage = "Error processing the Enrollment";
        /// <summary>
        /// Null when the parameterless constructor is used.
        /// </summary>
        public string ErrorCode { get; set; }

        public EnrollmentException()
        {
        }

        public EnrollmentException(string message, string errorCode) : base(message)
        {
            ErrorCode = errorCode;
        }
    }
}

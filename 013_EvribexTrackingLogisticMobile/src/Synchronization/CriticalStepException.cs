/*
 * Wraps a failed critical synchronization step's exception with a fixed message.
 */
using System;

namespace Evribex.Tracking.Logistic.Mobile.Synchronization
{
    public class CriticalStepException : Exception
    {
        public CriticalStepException(Exception exception) : base("Critical Step Failed", exception)
        {
        }
    }
}

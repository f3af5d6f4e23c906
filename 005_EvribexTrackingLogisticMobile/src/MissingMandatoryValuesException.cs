/*
 * Exception carrying the key of the mandatory property that was found without a value.
 */
using System;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class MissingMandatoryValuesException : Exception
    {
        public string PropertyKey { get; private set; }

        public MissingMandatoryValuesException(string propertyKey)
        {
            PropertyKey = propertyKey;
        }
    }
}

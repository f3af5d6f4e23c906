using System;

namespace Evribex.Tracking.Logistic.Mobile.Storage.Attributes
{
    /// <summary>
    /// Marks a string property of the legacy store that is kept encrypted.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class EncryptableAttribute : Attribute
    {
    }
}

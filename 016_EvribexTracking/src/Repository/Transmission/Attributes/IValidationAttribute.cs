namespace Evribex.Tracking.Repository.Transmission.Attributes
{
    /// <summary>
    /// A field attribute that checks the value it is set on.
    /// </summary>
    public interface IValidationAttribute
    {
        bool Validate(object value);
    }
}

/*
 * Byte codes for where an event came from; 0 means unknown.
 */
namespace Evribex.Tracking.Logistic
{
    public enum EventOrigins : byte
    {
        Unknown = 0,
        Mobile = 1,
        ExternalSystem = 2
    }
}

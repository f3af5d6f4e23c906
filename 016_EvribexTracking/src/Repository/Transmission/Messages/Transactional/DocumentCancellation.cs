using Evribex.Tracking.Repository.Transmission.Interfaces.Objects;
using System.Runtime.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Messages.Transactional
{
    /// <summary>
    /// This message adds no members. The inherited key, together with the required tracking
    /// location, is the whole payload.
    /// </summary>
    [DataContract(Name = "documentCancellation")]
    public class DocumentCancellation : BaseMessage
    {

    }
}

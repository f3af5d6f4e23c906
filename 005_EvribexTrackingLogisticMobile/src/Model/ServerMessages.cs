using System;
using System.Collections.Generic;
using Evribex.Tracking.Repository.Transmission.Interfaces.Messages;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    /// <summary>
    /// A link between two business entities as the server sends it.
    /// </summary>
    public class HBusinessEntityToBusinessEntity
    {
        public int BusinessEntityId { get; set; }
        public int LinkedBusinessEntityId { get; set; }
    }

    /// <summary>
    /// A page of preparation events; More tells where the next page starts.
    /// </summary>
    public class HSomePreparationEvents
    {
        public List<PreparationEvent> Events { get; set; }
        public Next More { get; set; }

        public class Next
        {
            public DateTimeOffset? Since { get; set; }
            public int? Skip { get; set; }
            public bool HasMore { get; set; }
        }
    }

    /// <summary>
    /// How one transmission target received an event.
    /// </summary>
    public class HMobileTransmissionDetail
    {
        public string ResponseMessage { get; set; }
        public string AcknowledgmentStatus { get; set; }
        public TransmissionStatusDescription AcknowledgmentTransmissionStatus { get; set; }
    }

    /// <summary>
    /// What the server knows of a delivery note's dispatch.
    /// </summary>
    public class HDispatchInfo
    {
        public string DeliveryNoteNumber { get; set; }
    }
}

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    /// <summary>
    /// The state of an event's transmission to a target, as the server reports it.
    /// </summary>
    public enum BriveriaTransmissionStatus
    {
        Undefined = 0,
        Initializing,
        WaitingForDispatch,
        TransmissionInProgress,
        Success,
        SuccessWithWarning,
        Error,
        Rejected,
        RejectedWithoutAck,
        UnableToReachEndpoint,
        AuthorizationMissing,
        UserActionRequired,
        Incomplete,
        PendingForApproval,
        NotRelevantForTPD,
        RecallInProgress,
        Recalled,
        RecalledWithWarning,
        RecallFailed,
        RecallRejected
    }

    /// <summary>
    /// Whether a target acknowledged a transmission; the values are those of BriveriaTransmissionStatus.
    /// </summary>
    public enum TransmissionStatusDescription
    {
        NOT_ACKNOWLEDGED = BriveriaTransmissionStatus.Undefined,
        ACKNOWLEDGED = BriveriaTransmissionStatus.Success,
        REJECTED = BriveriaTransmissionStatus.Rejected
    }
}

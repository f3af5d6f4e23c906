using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Evribex.Tracking.Logistic.Mobile.Model;

namespace Evribex.Tracking.Logistic.Mobile.Services
{
    /// <summary>
    /// An event whose transmission status can be asked of the server.
    /// </summary>
    public interface ITransmissionStatusEvent
    {
        string EventUid { get; }

        string DocumentUid { get; }

        REvent Event { get; }
    }

    /// <summary>
    /// Fetches the transmission status of events from the server and stores it.
    /// </summary>
    public interface ITransmissionStatusUpdater
    {
        Task<List<RTransmissionStatus>> UpdateTransmissionStatusOfSelectedEvents(IEnumerable<ITransmissionStatusEvent> events, CancellationToken token = default);

        int DetermineActiveTargetType();
    }
}

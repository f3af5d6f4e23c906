/*
 * Backs the detail page of one event picked from the event list. Initialize must run first: it
 * keeps the parent list view model, the list's collection and the selected event, and then
 * notifies the view of Events. Changing the selection re-raises Documents, which is rebuilt each
 * time it is read from the selected event's document and that document's related documents. The
 * transmission command first fills a transmission detail from the event's list data, then asks the
 * facade for the server's version, and finally pushes the transmission page with whichever detail
 * it has.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.UI;
using Microsoft.Extensions.Logging;

namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// The detail of an event of the event list: its heading, its documents and its items; the transmission
    /// status opens the transmission page.
    /// </summary>
    public class EventDetailViewModel : BasePageViewModel
    {
        private readonly IFacadeService facade;
        private readonly Services.ITransmissionStatusUpdater transmissionStatusUpdater;
        private EventListViewModel parent;
        private EventItem selectedEvent;

        public EventDetailViewModel(ILogger<EventDetailViewModel> logger, IFacadeService facade, Services.ITransmissionStatusUpdater transmissionStatusUpdater) : base(logger)
        {
            this.facade = facade;
            this.transmissionStatusUpdater = transmissionStatusUpdater;
            TransmissionCommand = new SimpleCommand(ShowTransmission);
        }

        public ObservableCollection<EventItem> Events { get; private set; }

        public EventItem SelectedEvent
        {
            get => selectedEvent;
            set
            {
                // Documents is computed, so its change is raised only when the selection really
                // changes.
                if (SetProperty(ref selectedEvent, value))
                    RaisePropertyChanged(nameof(Documents));
            }
        }

        /// <summary>
        /// The selected event's document and the documents related to it.
        /// </summary>
        public List<DocumentItem> Documents => SelectedEvent?.Event.Document == null
            ? new List<DocumentItem>()
            : new[] { SelectedEvent.Event.Document }.Concat(SelectedEvent.Event.Document.RelatedDocuments).Select(d => new DocumentItem(d)).ToList();

        public SimpleCommand TransmissionCommand { get; }

        public void Initialize(EventListViewModel parent, ObservableCollection<EventItem> events, EventItem selected)
        {
            this.parent = parent;
            Events = events;
            SelectedEvent = selected;
            RaisePropertyChanged(nameof(Events));
        }

        private async void ShowTransmission()
        {
            if (SelectedEvent == null)
                return;
            // The parent list, if any, is given the selected event before the page changes.
            parent?.UpdatesSelectedEventItem(SelectedEvent);
            // The acknowledgment status starts from the list's transmission status; a null
            // TransmissionStatus leaves it null.
            var detail = new HEventTransmissionDetail
            {
                EventTypeTranslated = SelectedEvent.EventTypeTranslated,
                EventCreationDate = SelectedEvent.EventCreationDate.LocalDateTime.ToString(),
                DocumentNumber = SelectedEvent.DocumentNumber,
                TransmissionStatusIcon = SelectedEvent.TransmissionStatusIcon,
                TransmissionStatusIconColor = SelectedEvent.TransmissionStatusIconColor,
                TransmissionStatusText = SelectedEvent.TransmissionStatusText,
                MobileTransmissionDetail = new HMobileTransmissionDetail { AcknowledgmentStatus = SelectedEvent.TransmissionStatus?.AcknowledgeCode },
            };
            try
            {
                // The server's response to the event's transmission; without the server the page shows the list's status.
                detail.MobileTransmissionDetail = await facade.GetEventTransmissionDetails(SelectedEvent.EventUid, transmissionStatusUpdater.DetermineActiveTargetType()) ?? detail.MobileTransmissionDetail;
            }
            catch (System.Exception e)
            {
                // The exception is only logged, so this async void command does not end with an
                // unhandled exception, and the push below still runs.
                Logger.LogWarning(e, "EventDetailViewModel:ShowTransmission the transmission details could not be read");
            }
            // The page slides in from the right and receives the detail through its Initialize.
            await NavigationService.Push<EventTransmissionViewModel>(TransitionType.SlideFromRight, vm => vm.Initialize(detail));
        }
    }
}

/*
 * Loads events from the Realm database, leaving out delivery-note documents, and turns them into
 * EventItem rows for a filterable, searchable list. The constructor builds the event-type filter
 * items and the recent event set. The full history is loaded lazily, only once
 * ShowMoreThanLast24Hours is set. FilterEvents derives _filteredEvents from the active list and
 * the three filter options, and SearchTextChanged narrows that set by document number into Events.
 * A status refresh asks ITransmissionStatusUpdater for transmission statuses, marks matching items
 * Synchronized and re-filters. IsBusy and ShowFilterPopup gate the refresh button, and Dispose
 * cancels pending refreshes and disposes the Realm.
 */
using Device = Xamarin.Forms.Device;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Acr.UserDialogs;
using Plugin.Iconize;

using Realms;

using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.UI;
using Evribex.Tracking.Logistic.Mobile.Services;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Properties;

using Xamarin.Essentials;
using Xamarin.Forms;
using Microsoft.Extensions.Logging;
using System.Diagnostics.CodeAnalysis;

namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// View model to list all registered events and get the synchronization status of events
    /// </summary>
    public class EventListViewModel : BasePageViewModel, IDisposable
    {
        private readonly ITransmissionStatusUpdater _transmissionStatusUpdater;
        private readonly Realm _realm;
        /// <summary>
        /// Events from the last day plus every event with SyncState 4, whatever its age. Built once
        /// in the constructor and never reassigned.
        /// </summary>
        private readonly ObservableCollection<EventItem> _lessThan24HourEvents;

        /// <summary>
        /// Null until the full history is first needed, then cached for the life of the view model.
        /// </summary>
        private ObservableCollection<EventItem> _allDatabaseEvents;
        /// <summary>
        /// Output of FilterEvents. It is usually a deferred Where query, so each enumeration
        /// re-runs it against the current item states and the current time. It also serves as the
        /// lock object for the busy checks in OpenFilter and RefreshStatus.
        /// </summary>
        private IEnumerable<EventItem> _filteredEvents;
        private readonly ILogger _logger;

        #region Event Fields

        /// <summary>
        /// The collection the page shows. It is replaced as a whole on every filter or search,
        /// never edited item by item.
        /// </summary>
        private ObservableCollection<EventItem> _events;

        private ObservableCollection<EventFilterItem> _eventFilters;
        private string _searchText;
        private bool _showFilterPopup;
        private bool _showSynchronizedEvents = true;
        private bool _showMoreThanLast24Hours;

        /// <summary>
        /// Maps the raw event type string to its scan mode. LoadAndMapEventsFromDatabase reads it,
        /// so it must be filled first.
        /// </summary>
        private Dictionary<string, ScanModes> _scanModeList;
        private Dictionary<string, Logistic.EventTypes> _eventTypeList;
        /// <summary>
        /// Passed to the status updater so that Dispose can stop an in-flight refresh.
        /// </summary>
        private readonly CancellationTokenSource cancellationToken = new CancellationTokenSource();

        /// <summary>
        /// Plain fields rather than properties, so changing them raises no property-changed
        /// notification.
        /// </summary>
        public bool CanRefreshStatusFromItrackDctaHub;
        public bool CanRefreshStatusFromVault;

        #region UI Action Buttons

        private bool _isBusy;

        private bool _refreshStatusCommandEnabled = true;

        #endregion

        #endregion

        #region Import
        /// <summary>
        /// The order matters: LoadEventTypes must run before the events are mapped, or every item's
        /// ScanMode would fall back to 0.
        /// </summary>
        public EventListViewModel(ILogger<EventListViewModel> logger,
            ITransmissionStatusUpdater transmissionStatusUpdater, RealmGate realmGate) : base(logger)
        {
            _logger = logger;
            _transmissionStatusUpdater = transmissionStatusUpdater;
            // The Realm instance is owned by this view model and disposed in Dispose.
            _realm = ((BaseRealmGate)realmGate).GetInstance();
            SearchTextChangedCommand = new Command<TextChangedEventArgs>(SearchTextChanged);
            OpenFilterCommand = new Command(OpenFilter);
            RefreshStatusCommand = new Command(RefreshStatus);
            FilterTappedCommand = new Command<ItemTappedEventArgs>(FilterTapped);

            DoEventFilterCommand = new Command(DoEventFilter);
            ClearEventFilterCommand = new Command(ClearEventFilter);

            LoadEventTypes();
            _lessThan24HourEvents = LoadAndMapEventsFromDatabase(LoadLast24HoursOfEvents());

            // One filter item per distinct non-null event type, all inactive at first.
            var newList = _eventTypeList.Select(et => new EventFilterItem {EventType = et.Value, Active = false});
            EventFilters = new ObservableCollection<EventFilterItem>(newList);

            // Until the first FilterEvents call, the list is unfiltered, so events older than a
            // day with SyncState 4 also appear.
            _filteredEvents = _lessThan24HourEvents;
            Events = new ObservableCollection<EventItem>(_filteredEvents);
        }

        /// <summary>
        /// Returns the full history when ShowMoreThanLast24Hours is set and the recent set
        /// otherwise. Loading the history on first use can take a while and sets IsBusy.
        /// </summary>
        private ObservableCollection<EventItem> ActiveListOfEvents()
        {
            if (_showMoreThanLast24Hours)
            {
                if (_allDatabaseEvents == null)
                    LoadAllDatabaseEvents();

                return _allDatabaseEvents;
            }

            return _lessThan24HourEvents;
        }

        private void LoadAllDatabaseEvents()
        {
            // Marking the view model busy also disables and grays the refresh button while the
            // load runs.
            IsBusy = true;
            var allDbEvents = _realm.All<REvent>()
                .Filter("Document.DocumentType != 'DeliveryNote'");

            // LoadAndMapEventsFromDatabase sorts again by EventDateTimeUtc, so the final order is
            // newest event time first.
            allDbEvents = allDbEvents.OrderByDescending(e => e.LastUpdateDate);

            _allDatabaseEvents = LoadAndMapEventsFromDatabase(allDbEvents);
            IsBusy = false;

            // FilterEvents calls ActiveListOfEvents again, which now finds the cache filled, so
            // the load is not repeated.
            if (_allDatabaseEvents != null)
                FilterEvents();
        }

        /// <summary>
        /// Materialises every stored status and groups the records by six fields. It emits one new
        /// object per distinct combination, so records that agree on all six collapse into one.
        /// Fields outside the key keep their defaults, and the new objects are not added to the
        /// Realm.
        /// </summary>
        public IEnumerable<RTransmissionStatus> GetTransmittedStatus()
        {
            return _realm.All<RTransmissionStatus>().ToListHackP1().GroupBy(d =>
                    new
                    {
                        d.TransmissionId,
                        d.TransmissionTargetId,
                        d.EventUid,
                        d.AcknowledgeCode,
                        d.Status,
                        d.IsRecallable,
                    })
                .Select(grp =>
                    new RTransmissionStatus
                    {
                        TransmissionId = grp.Key.TransmissionId,
                        TransmissionTargetId = grp.Key.TransmissionTargetId,
                        EventUid = grp.Key.EventUid,
                        AcknowledgeCode = grp.Key.AcknowledgeCode,
                        Status = grp.Key.Status,
                        IsRecallable = grp.Key.IsRecallable
                    })
                ;
        }

        #endregion

        #region Commands Handler

        public ObservableCollection<EventItem> Events
        {
            // Every read reapplies the alternating row colors to the current items.
            get => FillInAlternateColor(_events);
            set
            {
                _events = value;
                // FilterResultsText depends on _events, so it is raised together with the list.
                RaisePropertyChanged(nameof(FilterResultsText));
                RaiseCurrentPropertyChanged();
            }
        }

        /// <summary>
        /// Colors items in place by position: index 0 White, 1 WhiteSmoke, 2 White, and so on. A
        /// null list yields a new empty collection.
        /// </summary>
        private ObservableCollection<EventItem> FillInAlternateColor(ObservableCollection<EventItem> events)
        {
            if (events == null)
                return new ObservableCollection<EventItem>();

            for (var eventIndex = 0; eventIndex < events.Count; eventIndex++)
                if (eventIndex % 2 == 0)
                    events[eventIndex].BackgroundColor = Color.White;
                else
                    events[eventIndex].BackgroundColor = Color.WhiteSmoke;

            return events;
        }

        public ObservableCollection<EventFilterItem> EventFilters
        {
            get => _eventFilters;
            set
            {
                _eventFilters = value;
                RaiseCurrentPropertyChanged();
                RaisePropertyChanged(nameof(FilterButtonText));
            }
        }

        /// <summary>
        /// With active filters A, B and C, in EventFilters order, the text is "A (+2)". A single
        /// filter gives "A", and none gives the no-selection resource text.
        /// </summary>
        public string FilterButtonText
        {
            get
            {
                var activeFilters = EventFilters?.Where(ef => ef.Active);

                if (activeFilters == null || activeFilters.Count() <= 0)
                    return Resources.EventList_FilterButtonNoSelection;

                var firstFilter = activeFilters.First();

                return activeFilters.Count() == 1
                    ? $"{firstFilter.EventType}"
                    : $"{firstFilter.EventType} (+{activeFilters.Count() - 1})";
            }
        }

        public bool CanRefreshStatusFromBrivonorTpd
        {
            // The TPD target counts as refreshable only while the Syrarex feature is off. This
            // matches IsRefreshStatusVisible.
            get => !AppContext.DeviceSettings.IsSyrarexFeatureActivated &&
                   AppContext.DeviceSettings.IsTransmissionTargetEnabled(TargetTypes.BrivonorTPDTarget);
        }

        public bool CanRefreshStatusFromBrivonorTracking
        {
            get => AppContext.DeviceSettings.IsTransmissionTargetEnabled(TargetTypes.BrivonorTracking);
        }

        public bool CanRefreshStatusFromSolvatiaEpcisOut
        {
            get => AppContext.DeviceSettings.IsTransmissionTargetEnabled(TargetTypes.SolvatiaEpcisOutTarget);
        }

        /// <summary>
        /// True if any of the five targets can refresh. The last two come from the public fields.
        /// </summary>
        public bool CanRefreshStatusFromTransmission
        {
            get => CanRefreshStatusFromBrivonorTpd || CanRefreshStatusFromBrivonorTracking ||
                   CanRefreshStatusFromSolvatiaEpcisOut || CanRefreshStatusFromItrackDctaHub || CanRefreshStatusFromVault;
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                _searchText = value;
                RaiseCurrentPropertyChanged();
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                // Busy and the refresh button's enabled state always move in opposite directions
                // when this is set.
                RefreshStatusCommandEnabled = !value;
                _isBusy = value;
                RaiseCurrentPropertyChanged();
            }
        }

        public bool ShowSynchronizedEvents
        {
            get => _showSynchronizedEvents;
            set
            {
                _showSynchronizedEvents = value;
                RaiseCurrentPropertyChanged();
            }
        }

        public bool ShowMoreThanLast24Hours
        {
            get => _showMoreThanLast24Hours;
            set
            {
                _showMoreThanLast24Hours = value;
                RaiseCurrentPropertyChanged();
            }
        }

        public bool IsRefreshStatusVisible
        {
            get => !AppContext.DeviceSettings.IsSyrarexFeatureActivated;
        }

        private Color _refreshStatusCommandTextColor = Color.Black;

        public Color RefreshStatusCommandTextColor
        {
            get => _refreshStatusCommandTextColor;
            set
            {
                _refreshStatusCommandTextColor = value;
                RaiseCurrentPropertyChanged();
            }
        }

        public bool RefreshStatusCommandEnabled
        {
            get => _refreshStatusCommandEnabled;
            set
            {
                _refreshStatusCommandEnabled = value;
                RefreshStatusCommand.CanExecute(value);
                RaiseCurrentPropertyChanged();
                // Black text when enabled, gray when disabled.
                if (value)
                    RefreshStatusCommandTextColor = Color.Black;
                else
                    RefreshStatusCommandTextColor = Color.Gray;
            }
        }

        public bool ShowFilterPopup
        {
            get => _showFilterPopup;
            set
            {
                // Opening the popup disables refresh and closing it enables refresh. Whichever of
                // IsBusy and ShowFilterPopup was set last decides the button state.
                RefreshStatusCommandEnabled = !value;
                _showFilterPopup = value;
                RaiseCurrentPropertyChanged();
            }
        }

        /// <summary>
        /// Counts the list last assigned to Events; for 12 items the count 12 is formatted into the
        /// resource text.
        /// </summary>
        public string FilterResultsText =>
            string.Format(Resources.EventList_FilterResultsText, _events?.Count ?? 0);

        public Command SearchTextChangedCommand { get; set; }
        public Command OpenFilterCommand { get; set; }
        public Command RefreshStatusCommand { get; set; }
        public Command FilterTappedCommand { get; set; }
        public Command DoEventFilterCommand { get; set; }
        public Command ClearEventFilterCommand { get; set; }

        #endregion

        #region Event List Screen

        public async Task InitEventsListScreen()
        {
            // On entering the screen, refreshes only non-pending events created within the last
            // six hours.
            await ExecuteRefreshStatus(ActiveListOfEvents()
                .Where(e => e.SyncState != SynchronizationState.Pending &&
                            e.EventCreationDate > DateTimeOffset.Now.AddHours(-6)));
        }

        public async Task OpenEventDetailPage(EventItem selectedItem)
        {
            if (selectedItem == null)
                return;

            // The detail page receives the whole active list, not the filtered or searched Events.
            await NavigationService.Push<EventDetailViewModel>(TransitionType.ModalAnimated,
                vm => vm.Initialize(this, ActiveListOfEvents() ?? new ObservableCollection<EventItem>(),
                    selectedItem));
        }

        /// <summary>
        /// Opens the filter popup modal.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        private void OpenFilter(object sender)
        {
            lock (_filteredEvents)
            {
                // The popup cannot be toggled while a refresh or load is running.
                if (IsBusy) return;
            }

            ShowFilterPopup = !ShowFilterPopup;
        }

        /// <summary>
        /// Refreshes the Status
        /// </summary>
        /// <param name="sender">Sender object.</param>
        private async void RefreshStatus(object sender)
        {
            // The busy check and the set happen under one lock, so two quick taps cannot both
            // start a refresh.
            lock (_filteredEvents)
            {
                if (IsBusy)
                    return;

                IsBusy = true;
            }

            try
            {
                // Refreshes the filter result, ignoring any search text narrowing Events.
                await ExecuteRefreshStatus(_filteredEvents);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Execute the Refresh Status of the events in list
        /// </summary>
        /// <param name="events">IEnumerable of Events/</param>
        private async Task ExecuteRefreshStatus(IEnumerable<EventItem> events)
        {
            // Returns early when there are no events or no target is enabled. Only the Brivonor
            // TPD, Brivonor Tracking and Solvatia EPCIS-out targets call the updater; the other
            // two only log. Cancellation is logged as information, and any other failure is logged
            // and shown in a message box on the main thread. The finally clears IsBusy on every
            // path, the early returns included.
            try
            {
                // Any() runs the query when events is a deferred filter.
                if (events == null || !events.Any())
                    return;

                if (!CanRefreshStatusFromTransmission)
                    return;

                IsBusy = true;

                if (CanRefreshStatusFromBrivonorTpd || CanRefreshStatusFromBrivonorTracking ||
                    CanRefreshStatusFromSolvatiaEpcisOut)
                {
                    List<RTransmissionStatus> transmittedStatus =
                        await _transmissionStatusUpdater.UpdateTransmissionStatusOfSelectedEvents(events,
                            cancellationToken.Token);

                    if (transmittedStatus != null && transmittedStatus.Count > 0)
                    {
						// Marks the returned events Synchronized in memory.
						await UpdateInMemoryEventList(transmittedStatus);
						// Re-filtering is needed so that a pending-only view drops the events that
						// just became synchronized.
						FilterEvents();
                    }
                }
                else if (CanRefreshStatusFromItrackDctaHub)
                {
                    _logger.LogWarning($"EventListViewModel:ExecuteRefreshStatus Can't refresh status from Brivonor. Not implemented!");
                }
                else if(CanRefreshStatusFromVault)
                {
                    _logger.LogWarning($"EventListViewModel:ExecuteRefreshStatus Can't refresh status from Vault. Not implemented!");
                }
            }
            catch (OperationCanceledException)
            {
                _logger.LogInformation("UpdateTransmissionStatusOfSelectedEvents Task Cancelled");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "EventListViewModel:RefreshStatus", "Error refreshing the message status.");
                Device.BeginInvokeOnMainThread(() =>
                {
                    UIService.MessageBox(Resources.MessageBox_ErrorTitle,
                        Resources.CouldNotRefreshMessageStatus, Resources.Button_Close);
                });
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task UpdateInMemoryEventList(List<RTransmissionStatus> listTransmissionStatusToUpdate)
        {
            // Does nothing for an empty result or once the Realm has been closed.
            if (listTransmissionStatusToUpdate == null || !listTransmissionStatusToUpdate.Any() || _realm.IsClosed)
                return;

            //Doing a realm write with an async await call is not supported. It'll give an exception
            //after a certain time doing thread switches within the code executed with an async call
            //(including awaits). So usage of  AsyncExclusiveWrite is prohibited. Exclusive write
            //does not have this problem.
            await _realm.WriteEx(() =>
            {
                // Events is built from the same EventItem references as the active list, so a
                // match in either marks the same object. The second lookup catches items hidden by
                // the filter or the search.
                foreach (var recvd in listTransmissionStatusToUpdate)
                {
                    //this is a shortcut to eliminate linq search in case we are in the event list screen
                    var foundMemEvent = Events?.FirstOrDefault(fe => fe.EventUid == recvd.EventUid);
                    if (foundMemEvent != null)
                    {
                        foundMemEvent.SyncState = SynchronizationState.Synchronized;
                        continue;
                    }

                    //check the no memory events this time
                    var foundDbEvent = ActiveListOfEvents()?.FirstOrDefault(fe => fe.EventUid == recvd.EventUid);
                    if (foundDbEvent != null)
                    {
                        foundDbEvent.SyncState = SynchronizationState.Synchronized;
                    }
                }
            });
        }

        /// <summary>
        /// Filter Tapped Event Handler
        /// </summary>
        /// <param name="itemTappedEventArgs">Item tapped event arguments.</param>
        private void FilterTapped(ItemTappedEventArgs itemTappedEventArgs)
        {
            // Only toggles the flag. The list and FilterButtonText stay unchanged until
            // DoEventFilter or ClearEventFilter runs FilterEvents.
            if (itemTappedEventArgs.Item is EventFilterItem item)
            {
                item.Active = !item.Active;
            }
        }

        /// <summary>
        /// Clears the event filter.
        /// </summary>
        /// <param name="obj">Sender.</param>
        private void ClearEventFilter(object obj)
        {
            // Resets every option to its default: all types, synchronized events shown, last day
            // only. It then re-filters and closes the popup, which re-enables refresh.
            if (EventFilters != null)
                foreach (var eventFilter in EventFilters)
                    eventFilter.Active = false;

            ShowSynchronizedEvents = true;
            ShowMoreThanLast24Hours = false;
            FilterEvents();
            ShowFilterPopup = false;
        }

        /// <summary>
        /// Filters the event list depending on the selected filter options.
        /// </summary>
        /// <param name="obj">Sender.</param>
        public void DoEventFilter(object obj)
        {
            // Closing the popup first re-enables refresh before the list is rebuilt.
            ShowFilterPopup = false;
            FilterEvents();
        }

        /// <summary>
        /// Filters the events.
        /// </summary>
        private void FilterEvents()
        {
            // Three options give eight cases. No active type means all types. When
            // ShowSynchronizedEvents is false, only Pending events are kept. When
            // ShowMoreThanLast24Hours is false, only events created within one day of now (UTC)
            // are kept. For example, with one active type T, synchronized hidden and the last day
            // only, the result is the Pending events of type T from the past day.
            var events = ActiveListOfEvents();
            if (events == null)
                return;

            var activeFilters = EventFilters.Where(ef => ef.Active).Select(ef => ef.EventType).ToArray();

            // This day cutoff also drops the older SyncState 4 events that the recent set loaded.
            if (activeFilters.Length == 0)
            {
                if (ShowSynchronizedEvents)
                {
                    if (ShowMoreThanLast24Hours)
                        _filteredEvents = events;
                    else
                        _filteredEvents = events.Where(e => e.EventCreationDate >= DateTimeOffset.UtcNow.AddDays(-1));
                }
                else
                {
                    if (ShowMoreThanLast24Hours)
                        _filteredEvents = events.Where(e => e.SyncState == SynchronizationState.Pending);
                    else
                        _filteredEvents = events.Where(e =>
                            e.SyncState == SynchronizationState.Pending &&
                            e.EventCreationDate >= DateTimeOffset.UtcNow.AddDays(-1));
                }
            }
            else
            {
                if (ShowSynchronizedEvents)
                {
                    if (ShowMoreThanLast24Hours)
                        _filteredEvents = events.Where(e => activeFilters.Contains(e.EventType));
                    else
                        _filteredEvents = events.Where(e =>
                            activeFilters.Contains(e.EventType) &&
                            e.EventCreationDate >= DateTimeOffset.UtcNow.AddDays(-1));
                }
                else
                {
                    if (ShowMoreThanLast24Hours)
                        _filteredEvents = events.Where(e =>
                            activeFilters.Contains(e.EventType) && e.SyncState == SynchronizationState.Pending);
                    else
                        _filteredEvents = events.Where(e =>
                            activeFilters.Contains(e.EventType) && e.SyncState == SynchronizationState.Pending &&
                            e.EventCreationDate >= DateTimeOffset.UtcNow.AddDays(-1));
                }
            }

            // The new list reflects only the filters, so the search text is cleared to match.
            SearchText = null;
            Events = new ObservableCollection<EventItem>(_filteredEvents);
            // FilterTapped changes Active without notifying, so the button text is refreshed here.
            RaisePropertyChanged(nameof(FilterButtonText));
        }

        /// <summary>
        /// HC-165 - Filtering after number.
        /// </summary>
        /// <param name="textChangedEventArgs">Text changed event arguments</param>
        private void SearchTextChanged(TextChangedEventArgs textChangedEventArgs)
        {
            // Null, empty or whitespace-only text restores the full filter result.
            if (string.IsNullOrEmpty(textChangedEventArgs.NewTextValue) ||
                string.IsNullOrWhiteSpace(textChangedEventArgs.NewTextValue))
            {
                Events = new ObservableCollection<EventItem>(_filteredEvents);
                return;
            }

            // Case-insensitive substring match on DocumentNumber, so "ab1" matches "XAB12". Events
            // without a document number never match.
            var matches = _filteredEvents.Where(e =>
                e.DocumentNumber != null &&
                e.DocumentNumber.IndexOf(textChangedEventArgs.NewTextValue,
                    StringComparison.OrdinalIgnoreCase) >= 0);

            Events = new ObservableCollection<EventItem>(matches);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Keeps events whose EventDateTimeUtc is within one day of now, plus every event with
        /// SyncState 4 regardless of age. Delivery-note documents are excluded.
        /// </summary>
        private IQueryable<REvent> LoadLast24HoursOfEvents()
        {
            var oneDay = DateTimeOffset.UtcNow.AddDays(-1);
            return _realm.All<REvent>()
                .Filter("Document.DocumentType != 'DeliveryNote'")
                .Where(e => e.EventDateTimeUtc >= oneDay || e.SyncState == 4);
        }

        private void LoadEventTypes()
        {
            //we are forced to do this execution and the ToList() call on the last realm linq statement
            //it´s the only way to distinguish between a null event type and no existing event type at all
            var loaded = _realm.All<REvent>().Filter("Document.DocumentType != 'DeliveryNote'")
                .Filter("TRUEPREDICATE DISTINCT(EventType)")
                .ToList()
                .Select(e => e.EventType);

            _scanModeList = new Dictionary<string, ScanModes>();
            _eventTypeList = new Dictionary<string, Logistic.EventTypes>();

            // Null types are skipped. DISTINCT in the query keeps the keys from repeating, so Add
            // does not hit a duplicate.
            foreach (var entry in loaded)
                if (entry != null)
                {
                    _scanModeList.Add(entry, Helper.GetScanModeByEventType(entry));
                    _eventTypeList.Add(entry, ResourceHelper.GetEventTypeFromString(entry));
                }
        }

        /// <summary>
        /// Keeps only events with a document uid and sorts them newest EventDateTimeUtc first. Each
        /// event is wrapped in an EventItem whose ScanMode comes from _scanModeList; a null type is
        /// looked up as an empty string, and an unknown type gets 0.
        /// </summary>
        private ObservableCollection<EventItem> LoadAndMapEventsFromDatabase(IQueryable<REvent> events)
        {
            return new ObservableCollection<EventItem>(events.Filter("Document.DocumentUid != null").ToList()
                .OrderByDescending(e => e.EventDateTimeUtc)
                .Select(e =>
                {
                    var item = new EventItem(e);
                    item.ScanMode = _scanModeList != null && _scanModeList.TryGetValue(e.EventType ?? "", out var mode) ? mode : 0;
                    return item;
                }));
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Copies the edited document number back onto the matching item by uid. Items not
        /// currently shown in Events are left unchanged.
        /// </summary>
        public void UpdatesSelectedEventItem(EventItem ei)
        {
            var updateEvent = Events.FirstOrDefault(e => e.EventUid == ei.EventUid);

            if (updateEvent != null)
            {
                updateEvent.DocumentNumber = ei.DocumentNumber;
            }
        }

        #endregion

        public void Dispose()
        {
            // The navigation and the service container both dispose the view model: the second call finds it cancelled.
            if (!cancellationToken.IsCancellationRequested)
            {
                // Cancelling before disposing lets an in-flight status update see the
                // cancellation.
                cancellationToken.Cancel();
                cancellationToken.Dispose();
            }
            _realm.Dispose();
        }
    }
}

// Stand-in for Zebra's RFID API3 (an RFID reader device): the RFD2000 sled attached to the phone, with its handheld
// trigger, battery and the tags in its field. The host sets the attached reader and the tags, and presses the trigger.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Com.Zebra.Rfid.Api3
{
    public sealed class ENUM_TRANSPORT { public static readonly ENUM_TRANSPORT ServiceSerial = new ENUM_TRANSPORT(); }
    public sealed class ENUM_TRIGGER_MODE { public static readonly ENUM_TRIGGER_MODE RfidMode = new ENUM_TRIGGER_MODE(); }
    public sealed class START_TRIGGER_TYPE { public static readonly START_TRIGGER_TYPE StartTriggerTypeImmediate = new START_TRIGGER_TYPE(); }
    public sealed class STOP_TRIGGER_TYPE { public static readonly STOP_TRIGGER_TYPE StopTriggerTypeImmediate = new STOP_TRIGGER_TYPE(); }

    public sealed class STATUS_EVENT_TYPE
    {
        public static readonly STATUS_EVENT_TYPE HandheldTriggerEvent = new STATUS_EVENT_TYPE("HandheldTriggerEvent");
        public static readonly STATUS_EVENT_TYPE DisconnectionEvent = new STATUS_EVENT_TYPE("DisconnectionEvent");
        public static readonly STATUS_EVENT_TYPE BatteryEvent = new STATUS_EVENT_TYPE("BatteryEvent");
        private readonly string name;
        private STATUS_EVENT_TYPE(string name) => this.name = name;
        public override string ToString() => name;
    }

    public sealed class HANDHELD_TRIGGER_EVENT_TYPE
    {
        public static readonly HANDHELD_TRIGGER_EVENT_TYPE HandheldTriggerPressed = new HANDHELD_TRIGGER_EVENT_TYPE();
        public static readonly HANDHELD_TRIGGER_EVENT_TYPE HandheldTriggerReleased = new HANDHELD_TRIGGER_EVENT_TYPE();
    }

    public class InvalidUsageException : Java.Lang.Exception
    {
        public InvalidUsageException(string info) : base(info) => Info = info;
        public string Info { get; }
    }

    public class OperationFailureException : Java.Lang.Exception
    {
        public OperationFailureException(string statusDescription) : base(statusDescription) => StatusDescription = statusDescription;
        public string StatusDescription { get; }
    }

    public class TagData
    {
        public string TagID { get; set; }
    }

    public class TriggerInfo
    {
        public StartTriggerInfo StartTrigger { get; } = new StartTriggerInfo();
        public StopTriggerInfo StopTrigger { get; } = new StopTriggerInfo();

        public class StartTriggerInfo { public START_TRIGGER_TYPE TriggerType { get; set; } }
        public class StopTriggerInfo { public STOP_TRIGGER_TYPE TriggerType { get; set; } }
    }

    public class Antennas
    {
        private readonly Dictionary<int, AntennaRfConfig> configs = new Dictionary<int, AntennaRfConfig>();

        public AntennaRfConfig GetAntennaRfConfig(int antenna) => configs.TryGetValue(antenna, out var c) ? c : configs[antenna] = new AntennaRfConfig { TransmitPowerIndex = 270 };

        public class AntennaRfConfig
        {
            public int TransmitPowerIndex { get; set; }
        }
    }

    public interface IRfidEventsListener
    {
        void EventReadNotify(RfidReadEvents e);
        void EventStatusNotify(RfidStatusEvents e);
    }

    public class RfidReadEvents
    {
    }

    public class RfidStatusEvents
    {
        public StatusData StatusEventData { get; } = new StatusData();

        public class StatusData
        {
            public STATUS_EVENT_TYPE StatusEventType { get; set; }
            public HandheldData HandheldTriggerEventData { get; } = new HandheldData();
            public Battery BatteryData { get; } = new Battery();
        }

        public class HandheldData { public HANDHELD_TRIGGER_EVENT_TYPE HandheldEvent { get; set; } }

        public class Battery
        {
            public int Level { get; set; }
            public bool Charging { get; set; }
            public string Cause { get; set; }
        }
    }

    public class ReaderDevice
    {
        public ReaderDevice(RFIDReader reader) => RFIDReader = reader;
        public RFIDReader RFIDReader { get; }
    }

    public class Readers : IDisposable
    {
        /// <summary>The sleds attached to the phone; the host sets them.</summary>
        public static List<RFIDReader> Attached { get; } = new List<RFIDReader>();

        /// <summary>
        /// Both arguments are ignored in this stub; the readers listed are whatever the host put in
        /// Attached, not readers found over the given transport.
        /// </summary>
        public Readers(Context context, ENUM_TRANSPORT transport)
        {
        }

        public IList<ReaderDevice> AvailableRFIDReaderList => Attached.Select(r => new ReaderDevice(r)).ToList();

        public void Dispose()
        {
        }

        public interface IRFIDReaderEventHandler
        {
            void RFIDReaderAppeared(ReaderDevice readerDevice);
            void RFIDReaderDisappeared(ReaderDevice readerDevice);
        }
    }

    /// <summary>
    /// An RFD2000 sled: while an inventory runs, the tags in its field are read and each read is notified.
    /// </summary>
    public class RFIDReader
    {
        public RFIDReader()
        {
            Config = new ReaderConfig();
            Events = new ReaderEvents();
            Actions = new ReaderActions(this);
        }

        public bool IsConnected { get; private set; }
        public ReaderConfig Config { get; }
        public ReaderEvents Events { get; }
        public ReaderActions Actions { get; }
        public int BatteryLevel { get; set; } = 80;
        public bool Charging { get; set; }

        /// <summary>The tags in the reader's field.</summary>
        public List<string> TagsInField { get; } = new List<string>();

        /// <summary>
        /// Connecting always succeeds here, while the real API connects to the sled and can throw
        /// InvalidUsageException or OperationFailureException.
        /// </summary>
        public void Connect() => IsConnected = true;
        public void Reconnect() => IsConnected = true;
        public void Disconnect() => IsConnected = false;

        /// <summary>The user presses or releases the handheld trigger.</summary>
        public void PressTrigger(bool pressed) => Events.Status(e =>
        {
            e.StatusEventData.StatusEventType = STATUS_EVENT_TYPE.HandheldTriggerEvent;
            e.StatusEventData.HandheldTriggerEventData.HandheldEvent = pressed ? HANDHELD_TRIGGER_EVENT_TYPE.HandheldTriggerPressed : HANDHELD_TRIGGER_EVENT_TYPE.HandheldTriggerReleased;
        });

        public class ReaderConfig
        {
            public Antennas Antennas { get; } = new Antennas();
            public ENUM_TRIGGER_MODE TriggerMode { get; private set; }
            public TriggerInfo.StartTriggerInfo StartTrigger { get; set; }
            public TriggerInfo.StopTriggerInfo StopTrigger { get; set; }
            internal RFIDReader Reader { get; set; }

            public void SetTriggerMode(ENUM_TRIGGER_MODE mode, bool enabled) => TriggerMode = mode;

            /// <summary>
            /// Does nothing in this stub, whereas the real API answers with status events such as
            /// the battery level.
            /// </summary>
            public void GetDeviceStatus(bool battery, bool power, bool temperature)
            {
            }
        }

        public class ReaderEvents
        {
            private readonly List<IRfidEventsListener> listeners = new List<IRfidEventsListener>();
            public bool HandheldEvent { get; private set; }
            public bool TagReadEvent { get; private set; }
            public bool BatteryEvent { get; private set; }

            public void AddEventsListener(IRfidEventsListener listener) => listeners.Add(listener);
            public void RemoveEventsListener(IRfidEventsListener listener) => listeners.Remove(listener);
            public void SetHandheldEvent(bool enabled) => HandheldEvent = enabled;
            public void SetTagReadEvent(bool enabled) => TagReadEvent = enabled;
            /// <summary>
            /// The flag is ignored, and RfidReadEvents carries no tag data here; the real API can
            /// attach the read tags to each read event.
            /// </summary>
            public void SetAttachTagDataWithReadEvent(bool enabled) { }
            public void SetBatteryEvent(bool enabled) => BatteryEvent = enabled;

            internal void Read()
            {
                if (TagReadEvent) foreach (var l in listeners.ToList()) l.EventReadNotify(new RfidReadEvents());
            }

            internal void Status(Action<RfidStatusEvents> fill)
            {
                var e = new RfidStatusEvents();
                fill(e);
                // Status events go to every listener whether or not the handheld or battery event
                // was enabled, unlike Read above and unlike the real API, which only sends the
                // kinds of event turned on.
                foreach (var l in listeners.ToList()) l.EventStatusNotify(e);
            }
        }

        public class ReaderActions
        {
            private readonly RFIDReader reader;
            private readonly Queue<string> read = new Queue<string>();

            internal ReaderActions(RFIDReader reader)
            {
                this.reader = reader;
                Inventory = new InventoryActions(this);
            }

            public InventoryActions Inventory { get; }

            public TagData[] GetReadTags(int max)
            {
                var tags = new List<TagData>();
                while (read.Count > 0 && tags.Count < max) tags.Add(new TagData { TagID = read.Dequeue() });
                return tags.ToArray();
            }

            public class InventoryActions
            {
                private readonly ReaderActions actions;

                internal InventoryActions(ReaderActions actions) => this.actions = actions;

                public bool Running { get; private set; }

                /// <summary>Reads the tags in the field once and notifies the read.</summary>
                public void Perform()
                {
                    if (!actions.reader.IsConnected) throw new OperationFailureException("RFID_READER_NOT_CONNECTED");
                    Running = true;
                    // The field is read once and Perform returns; the real API keeps reading until
                    // Stop, so tags that come into the field after this call are not seen here.
                    foreach (var tag in actions.reader.TagsInField) actions.read.Enqueue(tag);
                    if (actions.read.Count > 0) actions.reader.Events.Read();
                }

                public void Stop() => Running = false;
            }
        }
    }
}

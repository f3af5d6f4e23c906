/*
 * Drives one Zebra RFID reader through static state. InitDevice picks the first reader on the
 * serial service transport. Connect waits for that lookup, connects, starts a cleanup timer and a
 * battery timer, and configures events and triggers. Release stops the timers, disconnects and
 * resets the state so InitDevice can run again. Inventory runs from StartScan/StopScan or from the
 * handheld trigger through the nested EventHandler. Tag IDs go through RFItemManager for duplicate
 * filtering and optional decoding, and every result, error, connection change and battery level
 * leaves only through the static events. InitDevice's lookup, Connect, StartScan, StopScan and the
 * trigger actions run on the thread pool, so callers return before the work ends.
 */
using System;
using System.Threading;
using System.Timers;
using System.Threading.Tasks;
using System.Collections.Generic;
using Android.Content;
using Android.Media;
using Android.Util;
using Com.Zebra.Rfid.Api3;
using Java.Lang;
using Exception = System.Exception;
using Console = System.Console;
using Timer = System.Timers.Timer;
using Android.App;


#nullable disable
namespace Evribex.Zebra.MXDevice
{
    // RFD2000
    internal class RFD2000 : Java.Lang.Object, Readers.IRFIDReaderEventHandler
    {
        /// <summary>
        /// Created once by InitDevice; Release disposes it and sets it to null, so the next
        /// InitDevice after a release builds a new one.
        /// </summary>
        private static Readers _readers;

        /// <summary>
        /// First entry of the available-reader list; its RFIDReader becomes Reader.
        /// </summary>
        private static Com.Zebra.Rfid.Api3.ReaderDevice _readerDevice;

        /// <summary>
        /// Antenna 1 RF settings read at connect time; only their TransmitPowerIndex is used,
        /// copied into AntennaPower.
        /// </summary>
        private static Antennas.AntennaRfConfig _antennaRFConfig;

        private static IList<Com.Zebra.Rfid.Api3.ReaderDevice> _lstAvailableRFIDReader;

        /// <summary>
        /// One listener shared by all connections: ConfigureReader creates it only while null, and
        /// Release unregisters it but keeps the instance, so later connections register the same
        /// object again.
        /// </summary>
        private static EventHandler _eventHandler;

        /// <summary>
        /// Requests battery status every 5000 ms after a connection; Release stops it, and so does
        /// TriggerBatteryLevel when Reader is null.
        /// </summary>
        private static Timer _tBattery;

        /// <summary>
        /// Calls RFItemManager.RemoveOldCodes on each tick; its interval is fixed from
        /// DoubleReadTimeout when Connect creates it.
        /// </summary>
        private static Timer _tReadTimeout;

        /// <summary>
        /// Created by the first Beep that passes the AutomaticBeep check and reused afterwards.
        /// </summary>
        private static ToneGenerator _toneGenerator;

        /// <summary>
        /// ToneGenerator volume, the top of its 0 to 100 range.
        /// </summary>
        private static readonly byte _beeperVolume = 100;

        /// <summary>
        /// Gates StartScan and the trigger press and release handling; EnableScan and DisableScan
        /// set it, and each successful ConfigureReader sets it back to true, overriding an earlier
        /// DisableScan.
        /// </summary>
        private static bool _scanningEnabled;

        /// <summary>
        /// Set true by InitDevice's background lookup once a reader is chosen; Connect polls it,
        /// while lookup failures and Release reset it to false.
        /// </summary>
        private static bool _initialized;

        /// <summary>
        /// The setters below copy these values into RFItemManager, which filters tags with them;
        /// assigning the RFItemManager fields directly leaves these copies stale.
        /// </summary>
        private static int _doubleReadTimeout;

        private static string _codeRegexpFilter;

        private static bool _useEPCDecoder;

        /// <summary>
        /// Null until InitDevice's lookup picks a reader and again after Release. The scan methods
        /// use it unchecked, so a null value there ends in their catch-all handlers as an error
        /// event.
        /// </summary>
        public static Com.Zebra.Rfid.Api3.RFIDReader Reader { get; set; }

        // Events
        public static event OnConnection OnDeviceConnected;
        /// <summary>
        /// Raised when ConfigureReader finishes, or at once by Connect when the reader was already
        /// connected.
        /// </summary>
        public delegate void OnConnection(Com.Zebra.Rfid.Api3.RFIDReader reader);
        public static event OnDisconnection OnDeviceDisconnected;
        /// <summary>
        /// Raised from EventStatusNotify on the SDK disconnection status event, whatever the
        /// scanning flag.
        /// </summary>
        public delegate void OnDisconnection(Com.Zebra.Rfid.Api3.RFIDReader reader);
        public static event OnBattery OnBatteryStatusUpdate;
        /// <summary>
        /// Arguments come straight from the SDK battery event data: level, charging flag and cause
        /// text.
        /// </summary>
        public delegate void OnBattery(int batteryLevel, bool charging, string batteryCause);
        public static event OnRead OnReadResult;
        /// <summary>
        /// items is RFItemManager's live inventory list for the current scan, not a copy; finished
        /// is false for each newly accepted tag and true once StopScan or a trigger release stops
        /// inventory.
        /// </summary>
        public delegate void OnRead(Com.Zebra.Rfid.Api3.RFIDReader reader, List<RFIDItem> items, bool finished);
        public static event OnError OnErrorTrigger;
        /// <summary>
        /// reader can be null, for example when Connect finds no reader or Release fails after
        /// clearing Reader.
        /// </summary>
        public delegate void OnError(Com.Zebra.Rfid.Api3.RFIDReader reader, string exceptionMessage);

        // Constants
        public static int AntennaPower = 0;
        public const string ERROR_CONNECTION = "Connection Error:";
        /// <summary>
        /// Sent by Connect after about ten seconds of waiting for InitDevice's lookup.
        /// </summary>
        public const string ERROR_CONNECTION_TIMOUT = "Connection Error: Timeout reached at InitDevice - Program took too much time searching for a RFID Reader.";
        /// <summary>
        /// Sent with a null reader when Connect finds no Reader once the lookup has finished.
        /// </summary>
        public const string ERROR_CONNECTION_TRYAGIN = "Connection Error: There was an error while connecting the RFID scanner.Please try again.";

        /// <summary>
        /// Set this before Connect: the cleanup timer interval is computed from it only there,
        /// while RFItemManager picks up later changes at its next RemoveOldCodes.
        /// </summary>
        public static int DoubleReadTimeout
        {
            get { return _doubleReadTimeout; }
            set { _doubleReadTimeout = value; RFItemManager.DoubleReadTimeout = value; }
        }

        /// <summary>
        /// Used only when UseEPCDecoder is true, as a case-insensitive pattern that the decoded
        /// code must match.
        /// </summary>
        public static string CodeRegexpFilter
        {
            get { return _codeRegexpFilter; }
            set { _codeRegexpFilter = value; RFItemManager.CodeRegexpFilter = value; }
        }

        /// <summary>
        /// Switches RFItemManager between keeping raw tag IDs only and also decoding them and
        /// applying CodeRegexpFilter.
        /// </summary>
        public static bool UseEPCDecoder
        {
            get { return _useEPCDecoder; }
            set { _useEPCDecoder = value; RFItemManager.UseEPCDecoder = value; }
        }

        /// <summary>
        /// While false, Beep returns at once, so no tone plays for new tags.
        /// </summary>
        public static bool AutomaticBeep = false;

        /// <summary>
        /// Builds the Readers manager synchronously and then looks up readers on the thread pool,
        /// so the method returns before a reader is chosen; Connect covers this by polling
        /// _initialized. An empty reader list sets nothing, and Connect later times out.
        /// </summary>
        public static void InitDevice(Context context)
        {
            if (context == null)
            {
                context = Android.App.Application.Context;
            }
            if (_readers == null)
            {
                _readers = new Readers(context, ENUM_TRANSPORT.ServiceSerial);
            }
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    if (_readers != null)
                    {
                        if (_readers.AvailableRFIDReaderList != null)
                        {
                            _lstAvailableRFIDReader = _readers.AvailableRFIDReaderList;
                            if (_lstAvailableRFIDReader.Count > 0)
                            {
                                // An existing Reader is kept. Only a lookup that finds Reader
                                // null, as after Release, takes the first device.
                                if (Reader == null)
                                {
                                    _readerDevice = _lstAvailableRFIDReader[0];
                                    Reader = _readerDevice.RFIDReader;
                                    _initialized = true;
                                }
                            }
                        }
                    }
                }
                catch (InvalidUsageException ex)
                {
                    // An error event fires only when a Reader exists and is not connected;
                    // failures before a reader is chosen are only logged.
                    if (Reader != null)
                    {
                        if (!Reader.IsConnected)
                        {
                            if (!string.IsNullOrEmpty(ex.Info))
                            {
                                OnErrorTrigger.Invoke(Reader, ex.Info);
                                Log.Debug("Method <RFID.InitDevice> - ", ex.Info);
                            }
                        }
                    }
                    Log.Debug("Method <RFID.InitDevice> STACKTRACE - ", ex.StackTrace);
                    _initialized = false;
                }
                catch (OperationFailureException ex)
                {
                    if (Reader != null)
                    {
                        if (!Reader.IsConnected)
                        {
                            if (!string.IsNullOrEmpty(ex.StatusDescription))
                            {
                                OnErrorTrigger.Invoke(Reader, ex.StatusDescription);
                                Log.Debug("Method <RFID.InitDevice> - ", ex.StatusDescription);
                            }
                        }
                    }
                    Log.Debug("Method <RFID.InitDevice> STACKTRACE - ", ex.StackTrace);
                    _initialized = false;
                }
                catch (Exception ex)
                {
                    if (Reader != null)
                    {
                        if (!Reader.IsConnected)
                        {
                            OnErrorTrigger.Invoke(Reader, ex.Message);
                            Log.Debug("Method <RFID.InitDevice> - ", ex.Message);
                        }
                    }
                    Log.Debug("Method <RFID.InitDevice> STACKTRACE - ", ex.StackTrace);
                    _initialized = false;
                }
            });
        }

        /// <summary>
        /// Runs wholly on the thread pool and reports only through events: success through
        /// OnDeviceConnected, raised by ConfigureReader or at once if already connected, and
        /// failures through OnErrorTrigger.
        /// </summary>
        public static void Connect()
        {
            ThreadPool.QueueUserWorkItem(async _ =>
            {
                int counter = 0;
                while (!_initialized)
                {
                    counter++;
                    // The error fires on the 400th check, after 399 waits of 25 ms, which is about
                    // 9975 ms.
                    if (counter >= 400)
                    {
                        OnErrorTrigger.Invoke(Reader, ERROR_CONNECTION_TIMOUT);
                        return;
                    }
                    await Task.Delay(25);
                }
                if (Reader != null)
                {
                    if (!Reader.IsConnected)
                    {
                        try
                        {
                            // A failed Reconnect is ignored; the plain Connect below is tried
                            // whenever it did not leave the reader connected.
                            Reader.Reconnect();
                        }
                        catch { }

                        try
                        {
                            if (!Reader.IsConnected)
                            {
                                Reader.Connect();
                            }
                        }
                        catch (InvalidUsageException ex)
                        {
                            if (!string.IsNullOrEmpty(ex.Info))
                            {
                                OnErrorTrigger.Invoke(Reader, ex.Info);
                                Log.Debug("Method <RFID.Connect> - ", ex.Info);
                            }
                            else
                            {
                                OnErrorTrigger.Invoke(Reader, ex.Message);
                                Log.Debug("Method <RFID.Connect> - ", ex.Message);
                            }
                            Log.Debug("Methid <RFID.Connect> STACKTRACE - ", ex.StackTrace);
                        }
                        catch (OperationFailureException ex)
                        {
                            if (!string.IsNullOrEmpty(ex.StatusDescription))
                            {
                                OnErrorTrigger.Invoke(Reader, ex.StatusDescription);
                                Log.Debug("Method <RFID.Connect> - ", ex.StatusDescription);
                            }
                            else
                            {
                                OnErrorTrigger.Invoke(Reader, ex.Message);
                                Log.Debug("Method <RFID.Connect> - ", ex.Message);
                            }
                            Log.Debug("Method <RFID.Connect> STACKTRACE - ", ex.StackTrace);
                        }
                        catch (Exception ex)
                        {
                            OnErrorTrigger.Invoke(Reader, ex.Message);
                            Log.Debug("Method <RFID.Connect> - ", ex.Message);
                            Log.Debug("Method <RFID.Connect> STACKTRACE - ", ex.StackTrace);
                        }

                        // Timers and configuration are set up only if one of the attempts above
                        // connected; otherwise nothing more happens here.
                        if (Reader.IsConnected)
                        {
                            // The cleanup timer runs one second less often than the window, e.g.
                            // DoubleReadTimeout 5 gives a 4000 ms interval. A DoubleReadTimeout of
                            // 1 or less falls back to the smallest interval of this formula, 1000 ms.
                            _tReadTimeout = new Timer { Interval = System.Math.Max(DoubleReadTimeout - 1, 1) * 1000, Enabled = true };
                            // Each tick prunes RFItemManager's session list of codes older than
                            // DoubleReadTimeout seconds.
                            _tReadTimeout.Elapsed += ((sender, e) =>
                            {
                                RFItemManager.RemoveOldCodes();
                            });
                            _tReadTimeout.Start();
                            // The timer only requests a status; the level comes back through the
                            // BatteryEvent branch of EventStatusNotify, which raises
                            // OnBatteryStatusUpdate.
                            _tBattery = new Timer { Interval = 5000, Enabled = true };
                            _tBattery.Elapsed += ((sender, e) =>
                            {
                                TriggerBatteryLevel();
                            });
                            _tBattery.Start();
                            try
                            {
                                // Only antenna 1's transmit power index is read and exposed
                                // through AntennaPower; nothing here writes it back.
                                _antennaRFConfig = Reader.Config.Antennas.GetAntennaRfConfig(1);
                                AntennaPower = _antennaRFConfig.TransmitPowerIndex;
                                Log.Debug("Method <RFID.Connect> - ", "RFID Reader Connected");
                                ConfigureReader();
                            }
                            catch (Exception ex)
                            {
                                OnErrorTrigger.Invoke(Reader, ex.Message);
                                Log.Debug("Method <RFID.Connect> - ", ex.Message);
                                Log.Debug("Method <RFID.Connect> STACKTRACE - ", ex.StackTrace);
                            }
                        }
                    }
                    else
                    {
                        // Already connected: no new timers and no reconfiguration, just a battery
                        // request and the connected event, so the registered listener and triggers
                        // stay as they are.
                        TriggerBatteryLevel();
                        OnDeviceConnected.Invoke(Reader);
                    }
                }
                else
                {
                    OnErrorTrigger.Invoke(null, ERROR_CONNECTION_TRYAGIN);
                }
                return;
            });
        }

        /// <summary>
        /// Runs synchronously, unlike the other entry points. The timers stop first so no tick
        /// works on a reader being torn down, and the listener is removed before disconnecting.
        /// Because _readers and _initialized are reset, InitDevice must run again before Connect,
        /// or Connect times out.
        /// </summary>
        public static void Release()
        {
            try
            {
                if (Reader != null)
                {
                    if (_tBattery != null)
                    {
                        _tBattery.Stop();
                    }
                    if (_tReadTimeout != null)
                    {
                        _tReadTimeout.Stop();
                    }
                    if (Reader.Events != null)
                    {
                        Reader.Events.RemoveEventsListener(_eventHandler);
                    }
                    if (Reader.IsConnected)
                    {
                        Reader.Disconnect();
                    }
                    // Reader is cleared before _readers is disposed, so an exception from Dispose
                    // is reported with a null reader.
                    Reader = null;
                    _readers.Dispose();
                    _readers = null;
                    _initialized = false;
                }
            }
            catch (InvalidUsageException ex)
            {
                if (!string.IsNullOrEmpty(ex.Info))
                {
                    OnErrorTrigger.Invoke(Reader, ex.Info);
                    Log.Debug("Method <RFID.Release> - ", ex.Info);
                }
                else
                {
                    OnErrorTrigger.Invoke(Reader, ex.Message);
                    Log.Debug("Method <RFID.Release> - ", ex.Message);
                }
                Log.Debug("Method <RFID.Release> STACKTRACE - ", ex.StackTrace);
            }
            catch (OperationFailureException ex)
            {
                if (!string.IsNullOrEmpty(ex.StatusDescription))
                {
                    OnErrorTrigger.Invoke(Reader, ex.StatusDescription);
                    Log.Debug("Method <RFID.Release> - ", ex.StatusDescription);
                }
                else
                {
                    OnErrorTrigger.Invoke(Reader, ex.Message);
                    Log.Debug("Method <RFID.Release> - ", ex.Message);
                }
                Log.Debug("Method <RFID.Release> STACKTRACE - ", ex.StackTrace);
            }
            catch (Exception ex)
            {
                OnErrorTrigger.Invoke(Reader, ex.Message);
                Log.Debug("Method <RFID.Release> - ", ex.Message);
                Log.Debug("Method <RFID.Release> STACKTRACE - ", ex.StackTrace);
            }
        }
        
        /// <summary>
        /// Called from EventReadNotify for each newly accepted tag.
        /// </summary>
        public static void Beep()
        {
            if (!AutomaticBeep) return;
            if (_toneGenerator == null)
            {
                _toneGenerator = new ToneGenerator(Stream.Dtmf, _beeperVolume);
            }
            _toneGenerator.StartTone(Tone.PropBeep);
        }

        public static void EnableScan()
        {
            _scanningEnabled = true;
        }

        public static void DisableScan()
        {
            _scanningEnabled = false;
        }
        
        /// <summary>
        /// Does nothing while scanning is disabled. A new scan replaces the inventory list, so tags
        /// from the last scan stop counting as duplicates there, though the session list can still
        /// block them.
        /// </summary>
        public static void StartScan()
        {
            if (!_scanningEnabled) return;
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    RFItemManager.NewScan();
                    Reader.Actions.Inventory.Perform();
                }
                catch (InvalidUsageException ex)
                {
                    if (!string.IsNullOrEmpty(ex.Info))
                    {
                        OnErrorTrigger.Invoke(Reader, ex.Info);
                        Log.Debug("Method <RFID.StartScan> - ", ex.Info);
                    }
                    else
                    {
                        OnErrorTrigger.Invoke(Reader, ex.Message);
                        Log.Debug("Method <RFID.StartScan> - ", ex.Message);
                    }
                    Log.Debug("Method <RFID.StartScan> STACKTRACE - ", ex.StackTrace);
                }
                catch (OperationFailureException ex)
                {
                    if (!string.IsNullOrEmpty(ex.StatusDescription))
                    {
                        OnErrorTrigger.Invoke(Reader, ex.StatusDescription);
                        Log.Debug("Method <RFID.StartScan> - ", ex.StatusDescription);
                    }
                    else
                    {
                        OnErrorTrigger.Invoke(Reader, ex.Message);
                        Log.Debug("Method <RFID.StartScan> - ", ex.Message);    
                    }
                    Log.Debug("Method <RFID.StartScan> STACKTRACE - ", ex.StackTrace);
                }
                catch (Exception ex)
                {
                    OnErrorTrigger.Invoke(Reader, ex.Message);
                    Log.Debug("Method <RFID.StartScan> - ", ex.Message);
                    Log.Debug("Method <RFID.StartScan> STACKTRACE - ", ex.StackTrace);
                }
            });
        }

        /// <summary>
        /// Not gated by the scanning flag. After stopping, the current inventory list is sent once
        /// more with finished true, even if it is empty.
        /// </summary>
        public static void StopScan()
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    Reader.Actions.Inventory.Stop();
                    OnReadResult.Invoke(Reader, RFItemManager.GetInventoryList(), true);
                }
                catch (InvalidUsageException ex)
                {
                    if (!string.IsNullOrEmpty(ex.Info))
                    {
                        OnErrorTrigger.Invoke(Reader, ex.Info);
                        Log.Debug("Method <RFID.StopScan> - ", ex.Info);
                    }
                    else
                    {
                        OnErrorTrigger.Invoke(Reader, ex.Message);
                        Log.Debug("Method <RFID.StopScan> - ", ex.Message);
                    }
                    Log.Debug("Method <RFID.StopScan> STACKTRACE - ", ex.StackTrace);
                }
                catch (OperationFailureException ex)
                {
                    if (!string.IsNullOrEmpty(ex.StatusDescription))
                    {
                        OnErrorTrigger.Invoke(Reader, ex.StatusDescription);
                        Log.Debug("Method <RFID.StopScan> - ", ex.StatusDescription);
                    }
                    else
                    {
                        OnErrorTrigger.Invoke(Reader, ex.Message);
                        Log.Debug("Method <RFID.StopScan> - ", ex.Message);
                    }
                    Log.Debug("Method <RFID.StopScan> STACKTRACE - ", ex.StackTrace);
                }
                catch (Exception ex)
                {
                    OnErrorTrigger.Invoke(Reader, ex.Message);
                    Log.Debug("Method <RFID.StopScan> - ", ex.Message);
                    Log.Debug("Method <RFID.StopScan> STACKTRACE - ", ex.StackTrace);
                }
            });
        }

        /// <summary>
        /// Called by the battery timer, by Connect and after ConfigureReader. With no Reader it
        /// stops both timers instead, which ends any polling left running after Reader is cleared.
        /// </summary>
        private static void TriggerBatteryLevel()
        {
            try
            {
                if (Reader != null)
                {
                    // Asks only for battery status, the first flag; the level arrives later as a
                    // battery event, not as a value used here.
                    Reader.Config.GetDeviceStatus(true, false, false);
                }
                else
                {
                    if (_tBattery != null)
                    {
                        _tBattery.Stop();
                    }
                    if (_tReadTimeout != null)
                    {
                        _tReadTimeout.Stop();
                    }
                }
            }
            catch (InvalidUsageException ex)
            {
                if (!string.IsNullOrEmpty(ex.Info))
                {
                    OnErrorTrigger.Invoke(Reader, ex.Info);
                }
                Log.Debug("Method <RFID.TriggerBatteryLevel> - ", ex.Info);
                Log.Debug("Method <RFID.TriggerBatteryLevel> STACKTRACE - ", ex.StackTrace);
            }
            catch (OperationFailureException ex)
            {
                if (!string.IsNullOrEmpty(ex.StatusDescription))
                {
                    OnErrorTrigger.Invoke(Reader, ex.StatusDescription);
                }
                Log.Debug("Method <RFID.TriggerBatteryLevel> - ", ex.StatusDescription);
                Log.Debug("Method <RFID.TriggerBatteryLevel> STACKTRACE - ", ex.StackTrace);
            }
        }
        
        /// <summary>
        /// Only a connected reader is configured. Immediate start and stop triggers make inventory
        /// begin on Perform and end on Stop, so the handheld trigger takes effect only through the
        /// software handling in EventStatusNotify.
        /// </summary>
        private static void ConfigureReader()
        {
            if (Reader.IsConnected)
            {
                TriggerInfo triggerInfo = new TriggerInfo();
                triggerInfo.StartTrigger.TriggerType = START_TRIGGER_TYPE.StartTriggerTypeImmediate;
                triggerInfo.StopTrigger.TriggerType = STOP_TRIGGER_TYPE.StopTriggerTypeImmediate;

                try
                {
                    if (_eventHandler == null)
                    {
                        _eventHandler = new EventHandler(Reader);
                    }
                    Reader.Events.AddEventsListener(_eventHandler);
                    Reader.Events.SetHandheldEvent(true);
                    Reader.Events.SetTagReadEvent(true);
                    // Tag data is not attached to read events, so EventReadNotify pulls the tags
                    // itself with GetReadTags.
                    Reader.Events.SetAttachTagDataWithReadEvent(false);
                    // Puts the handheld trigger in RFID mode, so its presses reach
                    // EventStatusNotify as trigger events.
                    Reader.Config.SetTriggerMode(ENUM_TRIGGER_MODE.RfidMode, true);
                    Reader.Config.StartTrigger = triggerInfo.StartTrigger;
                    Reader.Config.StopTrigger = triggerInfo.StopTrigger;
                    Reader.Events.SetBatteryEvent(true);
                    // Set before OnDeviceConnected fires, so a StartScan called from a connected
                    // handler passes the gate.
                    _scanningEnabled = true;

                    OnDeviceConnected.Invoke(Reader);
                    TriggerBatteryLevel();
                }
                catch (InvalidUsageException ex)
                {
                    if (!string.IsNullOrEmpty(ex.Info))
                    {
                        OnErrorTrigger.Invoke(Reader, ex.Info);
                    }
                    Log.Debug("Method <RFID.ConfigureReader> - ", ex.Info);
                    Log.Debug("Method <RFID.ConfigureReader> STACKTRACE - ", ex.StackTrace);
                }
                catch (OperationFailureException ex)
                {
                    if (!string.IsNullOrEmpty(ex.StatusDescription))
                    {
                        OnErrorTrigger.Invoke(Reader, ex.StatusDescription);
                    }
                    Log.Debug("Method <RFID.ConfigureReader> - ", ex.StatusDescription);
                    Log.Debug("Method <RFID.ConfigureReader> STACKTRACE - ", ex.StackTrace);
                }
            }
        }
        
        /// <summary>
        /// Keeps no state and always works through RFD2000.Reader, so one instance stays valid
        /// across reconnects.
        /// </summary>
        public class EventHandler : Java.Lang.Object, IRfidEventsListener
        {

            /// <summary>
            /// The reader argument is not stored.
            /// </summary>
            public EventHandler(RFIDReader Reader)
            {

            }

            /// <summary>
            /// Pulls at most 100 buffered tags per notification. For each tag that RFItemManager
            /// accepts as new, it sends the whole current inventory list with finished false and
            /// tries to beep, so a burst of new tags gives one event per tag.
            /// </summary>
            public void EventReadNotify(RfidReadEvents e)
            {
                var myTags = RFD2000.Reader.Actions.GetReadTags(100);
                if (myTags != null)
                {
                    if (myTags.Length != 0)
                    {
                        for (var index = 0; index < myTags.Length; index++)
                        {
                            Log.Debug("Event <RFID.EventHandler.EventReadNotify> - ", "Tag ID " + myTags[index].TagID);
                            if (RFItemManager.DecodeAndInsert(myTags[index].TagID))
                            {
                                RFD2000.OnReadResult.Invoke(RFD2000.Reader, RFItemManager.GetInventoryList(), false);
                                RFD2000.Beep();
                            }
                        }
                    }
                }
            }

            public void EventStatusNotify(RfidStatusEvents rfidStatusEvents)
            {
                Log.Debug("Event <RFID.EventHandler.EventStatusNotify> - ", "Status Notification: " + rfidStatusEvents.StatusEventData.StatusEventType?.ToString());
                // Trigger press and release count only while scanning is enabled; the
                // disconnection and battery events below are forwarded either way.
                if (RFD2000._scanningEnabled)
                {
                    if (rfidStatusEvents.StatusEventData.StatusEventType == STATUS_EVENT_TYPE.HandheldTriggerEvent)
                    {
                        if (rfidStatusEvents.StatusEventData.HandheldTriggerEventData.HandheldEvent == HANDHELD_TRIGGER_EVENT_TYPE.HandheldTriggerPressed)
                        {
                            // A press does what StartScan does, a new inventory list and then
                            // Perform. It is queued so this callback returns without waiting on
                            // the SDK call.
                            ThreadPool.QueueUserWorkItem(_ =>
                            {
                                try
                                {
                                    // Scan Pressed
                                    RFItemManager.NewScan();
                                    RFD2000.Reader.Actions.Inventory.Perform();
                                }
                                catch (InvalidUsageException ex)
                                {
                                    if (!string.IsNullOrEmpty(ex.Info))
                                    {
                                        RFD2000.OnErrorTrigger.Invoke(RFD2000.Reader, ex.Info);
                                    }
                                    Log.Debug("Method <RFID.EventHandler.EventStatusNotify> - ", ex.Info);
                                    Log.Debug("Method <RFID.EventHandler.EventStatusNotify> STACKTRACE - ", ex.StackTrace);
                                }
                                catch (OperationFailureException ex)
                                {
                                    if (!string.IsNullOrEmpty(ex.StatusDescription))
                                    {
                                        RFD2000.OnErrorTrigger.Invoke(RFD2000.Reader, ex.StatusDescription);
                                    }
                                    Log.Debug("Method <RFID.EventHandler.EventStatusNotify> - ", ex.StatusDescription);
                                    Log.Debug("Method <RFID.EventHandler.EventStatusNotify> STACKTRACE - ", ex.StackTrace);
                                }

                                return;
                            });
                        }

                        if (rfidStatusEvents.StatusEventData.HandheldTriggerEventData.HandheldEvent == HANDHELD_TRIGGER_EVENT_TYPE.HandheldTriggerReleased)
                        {
                            // A release does what StopScan does, sending the final list with
                            // finished true.
                            ThreadPool.QueueUserWorkItem(_ =>
                            {
                                try
                                {
                                    // Scan Released
                                    RFD2000.Reader.Actions.Inventory.Stop();
                                    RFD2000.OnReadResult.Invoke(RFD2000.Reader, RFItemManager.GetInventoryList(), true);
                                }
                                catch (InvalidUsageException ex)
                                {
                                    if (!string.IsNullOrEmpty(ex.Info))
                                    {
                                        RFD2000.OnErrorTrigger.Invoke(RFD2000.Reader, ex.Info);
                                    }
                                    Log.Debug("Method <RFID.EventHandler.EventStatusNotify> - ", ex.Info);
                                    Log.Debug("Method <RFID.EventHandler.EventStatusNotify> STACKTRACE - ", ex.StackTrace);
                                }
                                catch (OperationFailureException ex)
                                {
                                    if (!string.IsNullOrEmpty(ex.StatusDescription))
                                    {
                                        RFD2000.OnErrorTrigger.Invoke(RFD2000.Reader, ex.StatusDescription);
                                    }
                                    Log.Debug("Method <RFID.EventHandler.EventStatusNotify> - ", ex.StatusDescription);
                                    Log.Debug("Method <RFID.EventHandler.EventStatusNotify> STACKTRACE - ", ex.StackTrace);
                                }

                                return;
                            });
                        }
                    }
                }
                if (rfidStatusEvents.StatusEventData.StatusEventType == STATUS_EVENT_TYPE.DisconnectionEvent)
                {
                    RFD2000.OnDeviceDisconnected.Invoke(RFD2000.Reader);
                }
                if (rfidStatusEvents.StatusEventData.StatusEventType == STATUS_EVENT_TYPE.BatteryEvent)
                {
                    RFD2000.OnBatteryStatusUpdate.Invoke(rfidStatusEvents.StatusEventData.BatteryData.Level, rfidStatusEvents.StatusEventData.BatteryData.Charging, rfidStatusEvents.StatusEventData.BatteryData.Cause);
                }
            }
        }

        /// <summary>
        /// These reader appeared and disappeared notifications of Readers.IRFIDReaderEventHandler
        /// have empty bodies here.
        /// </summary>
        public void RFIDReaderAppeared(ReaderDevice readerDevice)
        {
        }

        public void RFIDReaderDisappeared(ReaderDevice readerDevice)
        {
        }
    }
}

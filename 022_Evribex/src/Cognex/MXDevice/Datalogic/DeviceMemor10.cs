/*
 * Drives the Datalogic barcode manager and passes its decoded reads on as results named with this
 * library's symbology names. Connect creates the manager and subscribes Decoded; Decoded filters
 * each read by the per-symbology states and the all-off flag; Disconnect, Release and Dispose all
 * detach and release the manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Com.Datalogic.Decode;

namespace Evribex.Cognex.MXDevice.Datalogic
{
    /// <summary>
    /// The scan engine of a Datalogic Memor 10, through its barcode manager. Reads are named with this library's
    /// symbology names; the reads of symbologies turned off are dropped.
    /// </summary>
    internal class DeviceMemor10 : IDisposable
    {
        /// <summary>
        /// Explicit states per engine symbology; for that symbology they override
        /// allSymbologiesOff.
        /// </summary>
        private readonly Dictionary<Symbology, bool> symbologies = new Dictionary<Symbology, bool>();
        private bool allSymbologiesOff;
        private BarcodeManager manager;

        public event ConnectionHandler OnConnected;
        public event ResultsHandler OnResults;
        public event TriggerErrorHandler OnTriggerError;

        public int AntennaPower { get; set; }

        public void InitDevice(MXDeviceInitSettings settings) => AntennaPower = settings.RFID_AntennaPower;

        public void Connect()
        {
            try
            {
                // The manager is made once; a repeated Connect reuses it and reports success
                // again. If the constructor throws, manager stays null and the next call tries
                // again.
                if (manager == null)
                {
                    manager = new BarcodeManager();
                    manager.Read += Decoded;
                }

                // Events here are raised with a null sender.
                OnConnected?.Invoke(null, true, null);
            }
            catch (Exception e)
            {
                OnConnected?.Invoke(null, false, e.Message);
            }
        }

        /// <summary>
        /// The null check makes a second call do nothing, so Release and Dispose can both end up
        /// here.
        /// </summary>
        public void Disconnect()
        {
            if (manager == null)
            {
                return;
            }

            manager.Read -= Decoded;
            manager.Release();
            manager = null;
        }

        public void Release() => Disconnect();

        public void Dispose() => Disconnect();

        public void EnableAllSymbologies()
        {
            // Both all-on and all-off drop every per-symbology state, so they have to be applied
            // before the individual ones.
            symbologies.Clear();
            allSymbologiesOff = false;
        }

        public void DisableAllSymbologies()
        {
            symbologies.Clear();
            allSymbologiesOff = true;
        }

        public void SetSymbologyTypeEnabled(string symbologyType, bool enabled)
        {
            // Names with no engine mapping are ignored.
            if (SymbologyType.SymbologyTypeToMemor(symbologyType) is { } symbology)
            {
                symbologies[symbology] = enabled;
            }
        }

        public void SetAutomaticBeep(bool enabled)
        {
        }

        private void Decoded(DecodeResult result)
        {
            // An explicit state wins; otherwise the all-off flag decides. After
            // DisableAllSymbologies and then SetSymbologyTypeEnabled(name, true), only that
            // symbology passes.
            var enabled = symbologies.TryGetValue(result.Symbology, out var on) ? on : !allSymbologiesOff;
            if (!enabled)
            {
                return;
            }

            // IsGoodRead is true only when the engine gave text; NameOf looks the name up by
            // reflection on each read and takes the first matching field.
            OnResults?.Invoke(null, new List<MXDeviceReadResult>
            {
                new MXDeviceReadResult { ScannedCode = result.Text, IsGoodRead = result.Text != null, Symbology = NameOf(result.Symbology) }
            }, true);
        }

        /// <summary>
        /// This library's name of an engine symbology, or the engine's own name when the library has none.
        /// </summary>
        private static string NameOf(Symbology symbology) =>
            typeof(SymbologyType).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Select(f => (string)f.GetValue(null))
                .FirstOrDefault(name => SymbologyType.SymbologyTypeToMemor(name) == symbology)
            ?? symbology.ToString();
    }
}

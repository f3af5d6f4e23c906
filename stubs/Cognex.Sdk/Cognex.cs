// Stand-in for Cognex's DataMan and mobile barcode SDKs (a scanner device): the reader attached to the phone,
// which the host sets and makes read a code through Read.
using System;
using System.Collections.Generic;

namespace Com.Cognex.Dataman.Sdk
{
    public class DmccResponse
    {
        public DmccResponse(int status, string payLoad)
        {
            Status = status;
            PayLoad = payLoad;
        }

        public int Status { get; }
        public string PayLoad { get; }
    }

    /// <summary>
    /// A DataMan reader: its identity, battery and charger state, the configuration loaded into it, and the
    /// DMCC commands it was sent.
    /// </summary>
    public class DataManSystem
    {
        /// <summary>The reader attached to the phone, or null when none is.</summary>
        public static DataManSystem Attached { get; set; }

        public DataManSystem(string deviceType, string firmwareVersion, string serialNumber)
        {
            DeviceType = deviceType;
            FirmwareVersion = firmwareVersion;
            SerialNumber = serialNumber;
        }

        public string DeviceType { get; }
        public string FirmwareVersion { get; }
        public string SerialNumber { get; }
        public int BatteryLevel { get; set; } = 100;
        public bool OnCharger { get; set; }
        public bool IsConnected { get; private set; }
        public byte[] Configuration { get; private set; }
        public List<string> Commands { get; } = new List<string>();

        public event Action<string, string> ReadString;

        public void Connect() => IsConnected = true;

        public void Disconnect() => IsConnected = false;

        public void LoadConfiguration(byte[] data) => Configuration = data;

        public DmccResponse SendCommand(string command)
        {
            Commands.Add(command);
            return new DmccResponse(IsConnected ? 0 : 1, null);
        }

        /// <summary>The reader reads a code of the named symbology.</summary>
        public void Read(string code, string symbology)
        {
            if (IsConnected) ReadString?.Invoke(code, symbology);
        }
    }
}

namespace Com.Cognex.Mobile.Barcode.Sdk
{
    /// <summary>
    /// The phone's camera used as a reader: opened into the preview container the app gives it, it reads the code the
    /// host shows it (Read) while it is connected.
    /// </summary>
    public class PhoneCamera : Com.Cognex.Dataman.Sdk.DataManSystem
    {
        private PhoneCamera(object previewContainer, string license) : base("Camera", null, null)
        {
            PreviewContainer = previewContainer;
            License = license;
        }

        /// <summary>The camera last opened by the app, or null.</summary>
        public static PhoneCamera Opened { get; private set; }

        public object PreviewContainer { get; }

        public string License { get; }

        public static PhoneCamera Open(object previewContainer, string license) => Opened = new PhoneCamera(previewContainer, license);
    }

    public sealed class Symbology
    {
        private readonly string name;

        private Symbology(string name) => this.name = name;

        public static Symbology ValueOf(string name) => new Symbology(name);

        public override string ToString() => name;
    }
}

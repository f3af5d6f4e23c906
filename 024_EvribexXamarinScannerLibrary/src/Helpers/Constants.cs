/*
 * Holds the library's shared enums and one name-to-scanner lookup. GetScannerTypeByName turns a
 * configuration string into a ScannerTypes value. InformationTypes, AndroidRoles and TriggerModes
 * are the value sets that the device interface and its callbacks take.
 */
namespace Evribex.XamarinScannerLibrary.Helpers
{
    internal static class Constants
    {
        /// <summary>
        /// Matching is exact and case-sensitive, and only five names are recognised. Anything else
        /// falls back to Cognex_MX_Serie, including null and names such as "Urovo_DT50".
        /// </summary>
        internal static Constants.ScannerTypes GetScannerTypeByName(string name)
        {
            switch (name)
            {
                case ("Cognex_Dataman_Serie"):
                    return ScannerTypes.Cognex_Dataman_Serie;
                case ("Cognex_MX_Serie"):
                    return ScannerTypes.Cognex_MX_Serie;
                case ("Datalogic_Memor10"):
                    return ScannerTypes.Datalogic_Memor10;
                case ("Zebra_TC20_RFID"):
                    return ScannerTypes.Zebra_TC20_RFID;
                case ("Zebra_TC_Serie"):
                    return ScannerTypes.Zebra_TC_Serie;
                default:
                    return ScannerTypes.Cognex_MX_Serie;
            }
        }

        internal static int SelectDeviceActivity_RequestCode = 4242;

        internal enum AndroidRoles
        {
            Automatic,
            Accessory,
            Device
        }
        internal enum InformationTypes
        {
            FirmwareVersion,
            SerialNumber,
            DeviceType,
            CurrentStatus,
            Temperature,
            AntennaPower
        }
        internal enum ScannerTypes
        {
            /// <summary>
            /// Being first, this member is also default(ScannerTypes), the same value the name
            /// lookup falls back to.
            /// </summary>
            Cognex_MX_Serie,
            Cognex_Dataman_Serie,
            Cognex_Handheld_Serie,

            Zebra_TC20_RFID,
            Zebra_TC_Serie,

            Datalogic_Memor10,

            Bluebird_EF501,

            Android_Camera,

            Urovo_DT50
        }
        internal enum TriggerModes
        {
            Manual,
            Presentation,
            Self
        }
    }
}

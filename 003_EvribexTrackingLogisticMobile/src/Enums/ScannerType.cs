/*
 * Lists the scan engines, sorts them into families and reads ConfigurationPath attributes placed
 * on enum fields. ScannerType members take the values 0 to 29 in order, and the names after Apy
 * are aliases of earlier values. GetFamily classifies a type, and GetAttribute finds an enum
 * value's field by name through reflection.
 */
using System;
using System.Linq;

namespace Evribex.Tracking.Logistic.Mobile.Enums
{
    /// <summary>
    /// Scan engines. A manager's type and the engine key offered for it are aliases of one value; Intermec_SR61 and
    /// ZEBRA_RFD2000_RFID are compared by name and have values of their own.
    /// </summary>
    public enum ScannerType
    {
        None,
        MockFile,
        Honeywell2D,
        Honeywell1D,
        HoneywellCT45,
        Camera,
        COGNEX_MXDEVICE,
        COGNEX_DATAMANDEVICE,
        INTERNAL_IMAGER,
        INTERNAL_CAMERA,
        Impl_ZebraDataWedge_RS5100,
        ZEBRA_RFD2000,
        Datalogic,
        Urovo,
        Intermec_SR61,
        ZEBRA_RFD2000_RFID,
        IOSScanditSDK,
        Generic,
        Unitech,
        CSL,
        MC33,
        TC75,
        DP,
        Zebra,
        Cognex,
        KeyboardScanner,
        XSlateKeyboardScanner,
        BulkCamera,
        Bluetooth,
        Apy,

        /// <summary>
        /// Aliases compare equal to their targets, so DroidCognexSDKManateeWorks falls into the
        /// camera family through GetFamily, and DroidZebraSDKDPM equals DataMan.
        /// </summary>
        DroidCognexSDKManateeWorks = Camera,
        DroidCognexSDKMXDevice = COGNEX_MXDEVICE,
        CognexScanner = COGNEX_MXDEVICE,
        DroidZebraSDKDPM = COGNEX_DATAMANDEVICE,
        DataMan = COGNEX_DATAMANDEVICE,
        DroidZebraDataWedgeImager = INTERNAL_IMAGER,
        DroidZebraDataWedgeCamera = INTERNAL_CAMERA,
        DroidZebraDataWedgeRing = Impl_ZebraDataWedge_RS5100,
        DroidZebraRFD2000 = ZEBRA_RFD2000,
        DroidDatalogicImager = Datalogic,
        DroidUrovoSdk = Urovo,
        DroidHoneywellImager = Honeywell2D,
        DroidHoneywellIntermec = Honeywell1D
    }

    public enum ScannerNotifications
    {
        None,
        Beep
    }

    public enum ScannerFamily
    {
        Other,
        Camera,
        Datalogic
    }

    /// <summary>
    /// The path of a scanner's configuration file.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ConfigurationPath : Attribute
    {
        public ConfigurationPath(string path) => Path = path;

        public string Path { get; }
    }

    public static class ScannerTypeExtensions
    {
        /// <summary>
        /// Camera, BulkCamera and IOSScanditSDK, and any alias of Camera, form the camera family
        /// that ScannerBase.IsCameraDevice tests for. Datalogic has a family of its own, and every
        /// other type is Other.
        /// </summary>
        public static ScannerFamily GetFamily(this ScannerType type) => type switch
        {
            ScannerType.Camera or ScannerType.BulkCamera or ScannerType.IOSScanditSDK => ScannerFamily.Camera,
            ScannerType.Datalogic => ScannerFamily.Datalogic,
            _ => ScannerFamily.Other
        };

        /// <summary>
        /// Looks up the field named by value.ToString() and returns its first T attribute, ignoring
        /// inherited ones. It returns null when that field has none, or when ToString gives no
        /// field name, as for an undefined number. For an alias, the name ToString picks decides
        /// which field is read.
        /// </summary>
        public static T GetAttribute<T>(this Enum value) where T : Attribute =>
            value.GetType().GetField(value.ToString())?.GetCustomAttributes(typeof(T), false).OfType<T>().FirstOrDefault();
    }
}

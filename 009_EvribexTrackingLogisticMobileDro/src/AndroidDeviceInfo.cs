/*
 * Reports Android app and device details through IDeviceInfo: the app's version name and version
 * code, OS release fields, a device identifier, a display name for the hardware, and an emulator
 * guess. Each member reads platform state directly and no fields are shared, so members can be
 * called in any order. Package lookups choose the GetPackageInfo overload by SDK level. Most OS
 * reads are wrapped so that a failure yields empty text, but PackageBuildNumber, GetDeviceId,
 * GetDeviceType and IsSimulator have no such guard.
 */
using Android.OS;
using Android.Provider;
using Evribex.Library.Mobile.Concepts;
using Plugin.CurrentActivity;
using System;
using System.Text;

using static Android.OS.Build;

namespace Evribex.Tracking.Logistic.Mobile.Droid
{
    public class AndroidDeviceInfo : IDeviceInfo
    {
        /// <summary>
        /// Version name of this app's own package; any exception during the lookup makes it return
        /// an empty string.
        /// </summary>
        public string PackageVersion
        {
            get
            {
                try
                {
                    Android.Content.Context context = global::Android.App.Application.Context;

#pragma warning disable CA1416 // Проверка совместимости платформы
                    // From SDK 33 the lookup goes through the PackageInfoFlags overload, and below
                    // that through the int-flags overload; in both cases zero requests no extra
                    // package data.
                    return (int)VERSION.SdkInt < 33
                        ? context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName
                        : context.PackageManager.GetPackageInfo(context.PackageName, Android.Content.PM.PackageManager.PackageInfoFlags.Of(0)).VersionName;
                }
#pragma warning restore CA1416 // Проверка совместимости платформы
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Version code as text; there is no try/catch here, so a failed lookup throws to the
        /// caller.
        /// </summary>
        public string PackageBuildNumber
        {
            get
            {
                Android.Content.Context context = global::Android.App.Application.Context;
#pragma warning disable CA1416 // Проверка совместимости платформы
                // Up to SDK 28 it reads the int VersionCode, from 29 to 32 it reads
                // LongVersionCode through the int-flags overload, and from 33 it uses the flags
                // overload; SDK 30, for example, takes the middle branch.
                return (int)VERSION.SdkInt <= 28
                    ? context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionCode.ToString()
                    : (int)VERSION.SdkInt < 33
                            ? context.PackageManager.GetPackageInfo(context.PackageName, 0).LongVersionCode.ToString()
#pragma warning disable CA1416 // Проверка совместимости платформы, проверяется выше
                            : context.PackageManager.GetPackageInfo(context.PackageName, Android.Content.PM.PackageManager.PackageInfoFlags.Of(0)).LongVersionCode.ToString();
#pragma warning restore CA1416 // Проверка совместимости платформы, проверяется выше

            }
#pragma warning restore CA1416 // Проверка совместимости платформы
        }

        /// <summary>
        /// Builds one labelled line per field, eight lines in all; a field that throws keeps its
        /// label with nothing after it, so every label still appears.
        /// </summary>
        public string OSVersionDetails()
        {
            StringBuilder sb = new StringBuilder();

            // Each block resets stringToAdd to a label, appends the value, then calls AppendLine;
            // every label after the first begins with a space.
            string stringToAdd = "[Android Release]: ";
            try
            {
                stringToAdd += Android.OS.Build.VERSION.Release;
            }
            catch (Exception)
            {
                stringToAdd += string.Empty;
            }
            sb.AppendLine(stringToAdd);

            stringToAdd = " [Base Version]: ";
            try
            {
#pragma warning disable CA1416 // Проверка совместимости платформы
                // Reads a JVM system property rather than a Build field.
                stringToAdd += Java.Lang.JavaSystem.GetProperty("os.version");
            }
            catch (Exception)
            {
                stringToAdd += string.Empty;
            }
            sb.AppendLine(stringToAdd);

            stringToAdd = " [Base OS]: ";
            try
            {
                stringToAdd += Android.OS.Build.VERSION.BaseOs;
            }
            catch (Exception)
            {
                stringToAdd += string.Empty;
            }
            sb.AppendLine(stringToAdd);

            stringToAdd = " [Codename]: ";
            try
            {
                stringToAdd += Android.OS.Build.VERSION.Codename;
            }
            catch (Exception)
            {
                stringToAdd += string.Empty;
            }
            sb.AppendLine(stringToAdd);

            stringToAdd = " [Incremental:] ";
            try
            {
                stringToAdd += Android.OS.Build.VERSION.Incremental;
            }
            catch (Exception)
            {
                stringToAdd += string.Empty;
            }
            sb.AppendLine(stringToAdd);

            stringToAdd = " [Preview Sdk (Int)]: ";
            try
            {
                stringToAdd += Android.OS.Build.VERSION.PreviewSdkInt.ToString();
            }
            catch (Exception)
            {
                stringToAdd += string.Empty;
            }
            sb.AppendLine(stringToAdd);

            stringToAdd = " [Android Release Letter]: ";
            try
            {
                // SdkInt is an enum, so ToString gives its member name where one is defined.
                stringToAdd += Android.OS.Build.VERSION.SdkInt.ToString();
            }
            catch (Exception)
            {
                stringToAdd += string.Empty;
            }
            sb.AppendLine(stringToAdd);

            stringToAdd = " [SecurityPatch]: ";
            try
            {
                stringToAdd += Android.OS.Build.VERSION.SecurityPatch;
            }
            catch (Exception)
            {
                stringToAdd += string.Empty;
            }
            sb.AppendLine(stringToAdd);

            return sb.ToString();


        }

        /// <summary>
        /// Only the Release string, or empty text if reading it throws.
        /// </summary>
        public string OSVersion()
        {
            try
            {
                return Android.OS.Build.VERSION.Release;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public string GetDeviceId()
        {
            // Reads the secure AndroidId setting through the current activity's AppContext, not
            // Application.Context, and passes the raw value through CleanIdentifier.
            string? id = this.CleanIdentifier(Settings.Secure.GetString(CrossCurrentActivity.Current.AppContext.ContentResolver, Settings.Secure.AndroidId));
            return id;
        }

        public string GetDeviceType()
        {
            var manufacturer = Build.Manufacturer;
            var model = Build.Model;
#pragma warning restore CA1416 // Проверка совместимости платформы
            // Avoids repeating the maker: "Google" with "Pixel 7" gives "Google Pixel 7", while
            // "Google Pixel" is returned as it is. StartsWith is case-sensitive, so "samsung" with
            // "Samsung A5" gives "samsung Samsung A5".
            return model.StartsWith(manufacturer) ? model : $"{manufacturer} {model}";
        }

        public bool IsSimulator()
        {
            // Case-sensitive substring heuristic; a null fingerprint gives false.
            return Build.Fingerprint != null
                   && (Build.Fingerprint.Contains("vbox")
                       || Build.Fingerprint.Contains("generic")
#pragma warning restore CA1416 // Проверка совместимости платформы
                   );
        }
    }
}

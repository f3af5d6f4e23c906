/*
 * Builds a lowercase application-data key by putting a template prefix, chosen from the scan mode,
 * in front of the input key.
 */
using System;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Model;

namespace Evribex.Tracking.Logistic.Mobile
{
    public static class ApplicationDataExtensions
    {
        public static string BuildApplicationKey(this ScanModes mode, string inputKey)
        {
            string prefix;
            switch (mode)
            {
                case ScanModes.Case:
                    prefix = "template.case";
                    break;
                case ScanModes.Bundle:
                    prefix = "template.bundle";
                    break;
                case ScanModes.Pallet:
                    prefix = "template.pallet";
                    break;
                default:
                    // Modes without an explicit case use their enum name in the prefix.
                    prefix = $"template.{mode}";
                    break;
            }

            // Prefix and input are joined with no separator and lowered together, so Pallet with
            // input "X" gives "template.palletx".
            var key = prefix + inputKey;

            return key.ToLowerInvariant();
        }
    }
}

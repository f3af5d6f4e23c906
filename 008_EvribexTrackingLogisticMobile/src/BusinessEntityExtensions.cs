/*
 * Deactivates business entities of type 4 or 5 in the listed country codes when a required
 * identifier property is missing and the matching process setting forbids that.
 * BusinessEntitiesProcessControl holds the two settings, both true by default, so nothing is
 * deactivated unless a caller turns one off. The entity is changed in place and also returned.
 */
using System;
using System.Linq;
using Evribex.Tracking.Logistic.Mobile.Model;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class BusinessEntitiesProcessControl
    {
        public bool AllowsSyncDestWithoutFIDSetting { get; set; } = true;
        public bool AllowsSyncSoldToNoEOIDSetting { get; set; } = true;
    }

    public static class BusinessEntityExtensions
    {
        //https://www.nomenclature-navigator.com/nomenclature_menu_offline.aspx
        private static readonly string[] EuropeanCountryCodes =
            new[]
            {"AT","BE","BG","HR","CY","CZ","DK","EE","FI","FR","DE","GR","HU","IE","IT","LV","LT","LU","MT","NL","PL",
             "PT","RO","SK","SI","ES","SE","GB", "GF","GP","MQ","YT","RE","MF","AX", "XI"
            };

        /// <summary>
        /// Accepted property names for each identifier: matching ignores case, and the first
        /// matching property in the entity's list wins.
        /// </summary>
        private static readonly string[] EoIdKeys = new[] { "eo_id", "eoid", "EOID.leg.eutpd", "EOID.leg.uktpd", "EOID.leg.ecu" };
        private static readonly string[] FIdKeys = new[] { "f_id", "fid", "FID.leg.eutpd", "FID.leg.uktpd", "FID.leg.ecu" };

        public static RBusinessEntity CleanUnsuitableBusinessEntity(this RBusinessEntity be, BusinessEntitiesProcessControl ctrlProcess)
        {
            // Other types and other countries, including a null country code, are returned
            // untouched.
            if ((be.BusinessEntityTypeId != 5 && be.BusinessEntityTypeId != 4)
                || !EuropeanCountryCodes.Contains(be.IsoCountryCode) ) return be;

            // && binds tighter than ||, so there are two separate cases: type 5 with no facility
            // id, or type 4 with no economic operator id. An empty value counts as missing, and
            // IsActive is never set back to true here.
            if (be.BusinessEntityTypeId == 5
                && !ctrlProcess.AllowsSyncDestWithoutFIDSetting
                && GetFacilityId(be) == string.Empty
                || be.BusinessEntityTypeId == 4
                && !ctrlProcess.AllowsSyncSoldToNoEOIDSetting
                && GetEconomicOperatorId(be) == string.Empty)
                be.IsActive = false;


            return be;
        }

        private static string GetFacilityId(RBusinessEntity mbe)
        {
            // Both a null property list and a matching property with a null value give an empty
            // string.
            var retval = mbe.Properties?.FirstOrDefault(p => FIdKeys.Any(k => string.Equals(k, p.Name, StringComparison.OrdinalIgnoreCase)))?.Value;
            return retval ?? string.Empty;
        }
        
        private static string GetEconomicOperatorId(RBusinessEntity mbe)
        {
            var retval = mbe.Properties?.FirstOrDefault(p => EoIdKeys.Any(k => string.Equals(k, p.Name, StringComparison.OrdinalIgnoreCase)))?.Value;
            return retval ?? string.Empty;
        }
    }
}

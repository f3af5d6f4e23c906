/*
 * Turns raw scanned text into JSON and parses JSON into dynamic-barcode data. TryToDecode tries,
 * in order: text starting with "{" unchanged, gzip-compressed base64, then plain base64 for texts
 * over 50 characters, else the input as scanned. The Determine methods deserialize with
 * Newtonsoft.Json and return null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Evribex.Tracking.Logistic.Mobile.Common;
using Evribex.Tracking.Logistic.Mobile.Model;

namespace Evribex.Tracking.Logistic.Mobile.Helpers
{
    public static class DynamicBarcodeHandler
    {
        /// <summary>
        /// Expects a JSON array of objects with string values; any parse error is swallowed and
        /// yields null.
        /// </summary>
        public static List<Dictionary<string,string>> DetermineDynamicBarcode(string scannedCode)
        {
            List<Dictionary<string,string>> swGenerated = null;
            try
            {
                swGenerated = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(scannedCode);
            }
            catch (Exception)
            {
                
            }
            return swGenerated;
        }
        public static DynamicBarcode DetermineOldDynamicBarcode(string scannedCode)
        {
            DynamicBarcode swGenerated = null;
            try
            {
                swGenerated = Newtonsoft.Json.JsonConvert.DeserializeObject<DynamicBarcode>(scannedCode);
            }
            catch (Exception)
            {

            }
            return swGenerated;
        }

        public static string TryToDecode(string scannedCode)
        {
            // scannedCode must not be null, since this check runs outside any try. Text starting
            // with "[" is not caught here; "[" is not base64, so both decodes throw and the text
            // returns unchanged.
            if (scannedCode.StartsWith("{"))
            {
                return scannedCode;
            }
            try
            {
                return Decompress(scannedCode);
            }
            catch
            {}
            try
			{
                // Short codes such as "ABCD" are valid base64 but stay as scanned, because only
                // texts over 50 characters are tried.
                if (scannedCode.Length > 50)
                {
                    return Base64Decode(scannedCode);
                }
            }
            catch (Exception)
            {
            }
            return scannedCode;
        }

        private static string Base64Decode(string base64EncodedData) {
        var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }

        private static string Decompress(string base64Zipped)
        {
            using var outputStream = new System.IO.MemoryStream(System.Convert.FromBase64String(base64Zipped));
            using var gZipStream = new System.IO.Compression.GZipStream(outputStream, System.IO.Compression.CompressionMode.Decompress);
            using var streamReader = new System.IO.StreamReader(gZipStream);
            return streamReader.ReadToEnd();
        }
    }

}

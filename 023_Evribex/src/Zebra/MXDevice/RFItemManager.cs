/*
 * Keeps the tag IDs that RFD2000 reports in two lists: one for the current scan, replaced by
 * NewScan, and a session list pruned by age through RemoveOldCodes. DecodeAndInsert rejects an ID
 * found in either list, can decode it through Sgtin198 and filter it, and adds accepted IDs to
 * both lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Util;

namespace Evribex.Zebra.MXDevice
{
    internal class RFIDItem
    {
        public string TagID;
        public string DecodedTag;
        public DateTimeOffset CreationTime;

        public RFIDItem(string tagId, string decodedTag)
        {
            TagID = tagId;
            DecodedTag = decodedTag;
            CreationTime = DateTimeOffset.Now;
        }
    }

    internal static class RFItemManager
    {
        public static int DoubleReadTimeout;
        public static string CodeRegexpFilter;
        public static bool UseEPCDecoder;
        private static readonly string _regex = @".*";
        private static readonly List<RFIDItem> _lstSession = new List<RFIDItem>();
        private static List<RFIDItem> _lstInventory = new List<RFIDItem>();
        public static int Session_UniqueTags = 0;
        public static int Session_TotalTags = 0;

        public static List<RFIDItem> GetSessionList()
        {
            return _lstSession;
        }

        public static List<RFIDItem> GetInventoryList()
        {
            return _lstInventory;
        }

        private static byte[] FromHexString(this string hex)
        {
            if (hex.Length % 2 == 1) throw new Exception("The binary string cannot have an odd number of digits");

            var arr = new byte[hex.Length >> 1];
            for (var i = 0; i < hex.Length >> 1; ++i)
            {
                // Two characters per byte, high nibble first: "1F" gives (1 << 4) + 15 = 31.
                arr[i] = (byte) (((GetHexVal(hex[i << 1])) << 4) + (GetHexVal(hex[(i << 1) + 1])));
            }

            return arr;
        }

        private static int GetHexVal(char hex)
        {
            // Maps '0'-'9', 'A'-'F' and 'a'-'f' to 0-15, e.g. 'B' is 66 - 55 = 11; other
            // characters are not checked.
            return hex - (hex < 58 ? 48 : (hex < 97 ? 55 : 87));
        }

        public static void NewScan()
        {
            _lstInventory = new List<RFIDItem>();
        }

        public static void RemoveOldCodes()
        {
            // With DoubleReadTimeout 5, a code read at t = 0 leaves only at the first pruning tick
            // after t = 5 s, and it blocks later scans until then.
            foreach (var item in _lstSession.Where(x => x.CreationTime.AddSeconds(DoubleReadTimeout) < DateTimeOffset.Now).ToList())
            {
                _lstSession.Remove(item);
            }
        }

        public static bool DecodeAndInsert(string tagId)
        {
            if (_lstSession.Where(x => x.TagID == tagId).Count() +
                _lstInventory.Where(x => x.TagID == tagId).Count() > 0)
                return false;

            string auxTagId = "";
            if (UseEPCDecoder)
            {
                try
                {
                    var tag = new Sgtin198(tagId.FromHexString());
                    // "01" plus the EAN zero-padded to 14 digits, then "21" plus the serial
                    // number.
                    auxTagId = (("01" + String.Format("{0:D14}", tag.EAN) + "21" + tag.SerialNumber));
                    if (!Regex.IsMatch(auxTagId, CodeRegexpFilter, RegexOptions.IgnoreCase))
                    {
                        return false;
                    }
                }
                catch (Exception)
                {
                    // Any decode or regex failure, including a null CodeRegexpFilter, still stores
                    // the tag with an empty decoded value; only a mismatch drops it, unrecorded,
                    // so it is checked again on every read.
                    auxTagId = "";
                }
            }

            _lstInventory.Add(new RFIDItem(tagId, auxTagId));
            _lstSession.Add(new RFIDItem(tagId, auxTagId));
            return true;
        }
    }
}

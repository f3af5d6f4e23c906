/*
 * Describes an item type: its name, which is mapped lazily to the ItemType enum, and its code
 * rules, such as the allowed code lengths. Those lengths can also be read or set as one
 * semicolon-separated string.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class HItemTypeDescriptor
    {
        /// <summary>
        /// Used as the ItemType value when Name matches no enum member.
        /// </summary>
        private static readonly byte badItemTypes = byte.MaxValue;

        public byte ItemTypeId { get; set; }

        private string name;

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                // Clears the cached enum value so the next ItemType read parses the new name.
                itemType = null;
            }
        }

        private ItemType? itemType;

        public ItemType ItemType
        {
            get
            {
                // Parsed once, ignoring case, and then cached. A null or unknown name yields
                // (ItemType)255, and numeric strings also parse.
                return itemType ??= Enum.TryParse(this.Name, true, out ItemType out_result)
                    ? out_result
                    : (ItemType)badItemTypes;
            }
        }

        public string Description { get; set; }
        
        private string localCodeLengths;

        public string LocalCodeLengths
        {
            get
            {
                // Rebuilt from CodeLengths on every read, so [8, 13] gives "8;13". It is null when
                // CodeLengths is null.
                localCodeLengths = this.CodeLengths != null ? string.Join(";", this.CodeLengths) : null;
                return localCodeLengths;
            }

            set
            {
                localCodeLengths = value;
                // "8;13" sets CodeLengths to [8, 13], and null clears it. An empty or non-numeric
                // piece makes Convert.ToInt32 throw FormatException.
                CodeLengths = localCodeLengths?.Split(';').Select(c => Convert.ToInt32(c)).ToArray();
            }
        }

        public int[] CodeLengths { get; set; }
        public string RegularExpression { get; set; }
        public string[] FileExtension { get; set; }
        public byte Priority { get; set; }
        public string[] FilteredCharacters { get; set; }
        public string ProductionCodeName { get; set; }
        public bool SupportAlternateCodes { get; set; }
        public bool SupportGroupedDecode { get; set; }
        public bool IsUnlabelled { get; set; }
        public DateTimeOffset LastUpdateDate { get; set; }
    }
}

/*
 * Maps the ItemTypeDescriptors table, where each row describes one item type, and turns two stored
 * text columns into typed values. The Name setter clears a cached ItemType so that the enum is
 * parsed again on the next read. LocalCodeLengths converts between a semicolon-separated column
 * and the CodeLengths array.
 */
using System;
using System.Linq;

using SQLite;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    [Table("ItemTypeDescriptors")]
    [Obsolete("Use Realm", true)]
    public class ItemTypeDescriptor
    {
        // I'm pretty sure we can't get more than 256 item types, so I created a localized value for undefined item types.
        private static readonly byte badItemTypes = 255;
        
        private string name;
        /// <summary>
        /// Cache of the parsed Name, where null means it has not been parsed yet.
        /// </summary>
        private ItemType? itemType;
        private string localCodeLengths;
               
        public ItemTypeDescriptor() {}

        [PrimaryKey]
        public byte ItemTypeId { get; set; }

        [MaxLength(50)]
        public string Name
        {
            get => name;
            set
            {
                string localName = value;
                name = localName;
                itemType = null;
            }
        }

        [Ignore]
        public ItemType ItemType
        {
            get
            {
                // Parses without regard to case, once per Name. A null Name, or one that matches
                // no member, gives (ItemType)255.
                if (itemType == null)
                    itemType = Enum.TryParse(Name, true, out ItemType localItemType) ? localItemType : (ItemType)badItemTypes;
                return (ItemType)itemType;
            }
        }
        
        [MaxLength(255)]
        public string Description { get; set; }

        [MaxLength(50)]
        public string LocalCodeLengths
        {
            get
            {
                // Rebuilt from CodeLengths on every read, so [8, 13] gives "8;13", and a null
                // CodeLengths gives null.
                localCodeLengths = CodeLengths != null ? string.Join(";", CodeLengths) : null;
                return localCodeLengths;
            }
            set
            {
                localCodeLengths = value;
                // Splitting "8;13" gives [8, 13]. A non-numeric entry, including the empty one
                // from "8;", makes Convert.ToInt32 throw a FormatException.
                CodeLengths = localCodeLengths?.Split(';').Select(c => Convert.ToInt32(c)).ToArray();
            }
        }

        [Ignore]
        public int[] CodeLengths { get; set; }

        [MaxLength(500)]
        public string RegularExpression { get; set; }

        [Ignore]
        [MaxLength(10)]
        public string[] FileExtension { get; set; }

        public byte Priority { get; set; }

        [Ignore]
        [MaxLength(1000)]
        public string[] FilteredCharacters { get; set; }

        [MaxLength(255)]
        public string ProductionCodeName { get; set; }

        public bool SupportAlternateCodes { get; set; }

        public bool SupportGroupedDecode { get; set; }

        public bool IsUnlabelled { get; set; }

        [Ignore]
        public DateTimeOffset LastUpdateDate { get; set; } // set to current date by synchro
    }
}

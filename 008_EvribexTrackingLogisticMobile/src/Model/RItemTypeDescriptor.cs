/*
 * Describes an item type stored in Realm and keyed by a byte id. The stored name is parsed into an
 * ItemType value on first read and cached until Name is set again. The stored semicolon-separated
 * code lengths are kept as an int array that is not persisted.
 */
using System;
using System.Linq;

using Realms;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
	public class RItemTypeDescriptor : RealmObject
	{
		[Preserve]
		public RItemTypeDescriptor(){}

		[PrimaryKey]
		public byte ItemTypeId { get; set; }

		public string _Name { get; set; }

		private ItemType? itemType;

		public string Name
		{
			get => _Name;
			set {
				_Name = value;
				// Clearing the cache makes the next ItemType read parse the new name.
				itemType = null;
			}
		}

		private static readonly byte badItemTypes = byte.MaxValue;

		[Ignored]
		public ItemType ItemType
		{
			// The parse ignores case. An unknown name becomes byte.MaxValue cast to ItemType, and
			// that result is cached as well.
			get => itemType is null ? (ItemType)(itemType = (ItemType)(Enum.TryParse<ItemType>(Name, true, out var newItemType) ? (byte) newItemType : badItemTypes)) : (ItemType)itemType;
		}

		public string Description { get; set; }

		private string _LocalCodeLengths { get; set; }

		public string LocalCodeLengths
		{
			get
			{
				// Each read also rebuilds CodeLengths, for example "8;13" gives [8, 13] and a null
				// string gives null. Any part that is not a number makes Convert.ToInt32 throw.
				CodeLengths = _LocalCodeLengths?.Split(';').Select(c => Convert.ToInt32(c)).ToArray();
				return _LocalCodeLengths;
			}
			set
			{
				_LocalCodeLengths = value; 
				CodeLengths = _LocalCodeLengths?.Split(';').Select(c => Convert.ToInt32(c)).ToArray();
			}
		}

        [Ignored]
        public int[] CodeLengths { get; set; }

        public string RegularExpression { get; set; }

        [Ignored]
        public string[] FileExtension { get; set; }

        public byte Priority { get; set; }

        [Ignored]
        public string[] FilteredCharacters { get; set; }

        public string ProductionCodeName { get; set; }

        public bool SupportAlternateCodes { get; set; }

        public bool SupportGroupedDecode { get; set; }

        public bool IsUnlabelled { get; set; }

        [Ignored]
		public DateTimeOffset LastUpdateDate { get; set; }
	}
}

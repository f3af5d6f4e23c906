/*
 * Defines the Realm-stored device record, holding its identity, status, nullable per-entity dates,
 * a location link, and lists of settings, roles and features. Key defaults to the constant
 * UniqueKey, so every new instance gets the same primary key and the store is laid out for one
 * device row.
 */
using System;
using System.Collections.Generic;
using Realms;

namespace Evribex.Tracking.Logistic.Mobile.Model {
	public class RDevice : RealmObject {
		/// <summary>
		/// Primary key value that RDevice instances keep unless Key is overwritten.
		/// </summary>
		public const int UniqueKey = 1;
		[PrimaryKey]
		public int Key { get; set; } = UniqueKey;
		public int Id { get; set; }
		public string Name { get; set; }
		public string Code { get; set; }
		public byte? Status { get; set; }
		public DateTimeOffset? LastActivityDate { get; set; }
		public DateTimeOffset? ActivationDate { get; set; }
		public DateTimeOffset? LastServerProductDate { get; set; }
		public DateTimeOffset? LastServerBusinessEntityDate { get; set; }
		public string LastServerBusinessEntityTags { get; set; }
		public DateTimeOffset? LastServerItemTypeDate { get; set; }
		public DateTimeOffset? LastServerEventTypeDate { get; set; }
		public DateTimeOffset? LastServerStockItemDate { get; set; }
		public DateTimeOffset? LastServerTrackedEventDate { get; set; }
		public DateTimeOffset? LastServerBlackListedItemDate { get; set; }
		public DateTimeOffset? LastSynchronizationDate { get; set; }
		public DateTimeOffset? LastCertificateCheckDate { get; set; }
		public DateTimeOffset? LastServerAggregationDate { get; set; }
		public DateTimeOffset? LastServerPreparationEventDate { get; set; }
		public DateTimeOffset? LastServerShipmentEventDate { get; set; }
		public DateTimeOffset? LastServerConfigDate { get; set; }
		public DateTimeOffset? LastUserSynchDate { get; set; }
		public DateTimeOffset? LastCodeFormatDate { get; set; }
		public int? ActiveTransportId { get; set; }
		public RBusinessEntity TrackingLocation { get; set; }
		/// <summary>
		/// Realm fills get-only lists as to-many links, and RDeviceSetting reads this link back
		/// through its backlink.
		/// </summary>
		public IList<RDeviceSetting> DeviceSettings { get; }
		public IList<RRole> Roles { get; }
		public IList<RFeature> Features { get; }
		/// <summary>
		/// Realm does not write Ignored members to the file; they are kept in memory only.
		/// </summary>
		[Ignored]
		public Version MinimalVersion { get; set; }
		[Ignored]
		public DateTimeOffset? CurrentServerDateTime { get; set; }
	}
}

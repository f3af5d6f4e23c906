/*
 * Local record of this device in the Devices table. It is tied to a business entity as its
 * tracking location through TrackingLocationId and the ManyToOne TrackingLocation. The nullable
 * date columns each keep one timestamp per kind of data, plus activity, activation,
 * synchronization and certificate-check times, and null means none is stored. Settings, templates,
 * roles, minimal version, package path and server time exist only in memory.
 */
using System;
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    [Obsolete("Use Realm", true)]
    [TableAttribute("Devices")]
    public class Device {
        [PrimaryKey]
        public int Id { get; set; }

        /// <summary>
        /// Holds the Id of a BusinessEntity; SQLite-Net Extensions fills TrackingLocation from it
        /// when relationships are read.
        /// </summary>
        [ForeignKey(typeof(BusinessEntity))]
        public int TrackingLocationId { get; set; }

        [MaxLength(50)]
        public string Name { get; set; }

        [MaxLength(50)]
        public string Code { get; set; }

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

        [ManyToOne]
        public BusinessEntity TrackingLocation { get; set; }

        /// <summary>
        /// Every member from here on is marked Ignore, so none is a column, and each comes back
        /// null after a row is read from the table.
        /// </summary>
        [Ignore]
        public List<DeviceSetting> DeviceSettings { get; set; }

        [Ignore]
        public List<Template> Templates { get; set; }

        [Ignore]
        public List<Role> Roles { get; set; }

        [Ignore]
        public Version MinimalVersion { get; set; }

        [Ignore]
        public string ApkPath { get; set; }

        [Ignore]
        public DateTimeOffset? CurrentServerDateTime { get; set; }
    }
}

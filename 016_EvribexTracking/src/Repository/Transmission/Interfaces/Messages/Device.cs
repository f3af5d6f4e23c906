/*
 * Data contracts describing a device and what comes with it: its settings, templates, tracking
 * location, roles and features. Device holds lists of DeviceSetting, Template, Role and Feature,
 * plus a BusinessEntity as its tracking location, so one message carries the whole device record.
 * Id, Name, Code and CurrentServerDateTime are required on Device, and a data contract
 * deserializer throws when any of them is missing. Absent lists stay null rather than empty.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Interfaces.Messages
{
    [DataContract]
    public class Device
    {
        [DataMember(Name = "Id", IsRequired = true)]
        public int Id { get; set; }

        [DataMember(Name = "Name", IsRequired = true)]
        public string Name { get; set; }

        [DataMember(Name = "Code", IsRequired = true)]
        public string Code { get; set; }

        /// <summary>
        /// Activity and activation dates travel as strings, unlike CurrentServerDateTime, which is
        /// a DateTimeOffset.
        /// </summary>
        [DataMember(Name = "LastActivityDate", IsRequired = false)]
        public string LastActivityDate { get; set; }

        [DataMember(Name = "ActivationDate", IsRequired = false)]
        public string ActivationDate { get; set; }

        [DataMember(Name = "DeviceSettings", IsRequired = false)]
        public List<DeviceSetting> DeviceSettings { get; set; }

        [DataMember(Name = "Templates", IsRequired = false)]
        public List<Template> Templates { get; set; }

        /// <summary>
        /// Reuses the full BusinessEntity contract, so its own required members apply whenever this
        /// element is present.
        /// </summary>
        [DataMember(Name = "TrackingLocation", IsRequired = false)]
        public BusinessEntity TrackingLocation { get; set; }

        [DataMember(Name = "Roles", IsRequired = false)]
        public List<Role> Roles { get; set; }

        /// <summary>
        /// Nullable, so an absent value stays distinct from any transport id, including 0.
        /// </summary>
        [DataMember(Name = "ActiveTransportId", IsRequired = false)]
        public int? ActiveTransportId { get; set; }

        [DataMember(Name = "MinimalVersion", IsRequired = false)]
        public Version MinimalVersion { get; set; }

        [DataMember(Name = "MinSupportedVersion", IsRequired = false)]
        public Version MinSupportedVersion { get; set; }

        [DataMember(Name = "CurrentServerDateTime", IsRequired = true)]
        public DateTimeOffset CurrentServerDateTime { get; set; }

        [DataMember(Name = "ApkPath", IsRequired = false)]
        public string ApkPath { get; set; }

        [DataMember(Name = "Features", IsRequired = false)]
        public List<Feature> Features { get; set; }

        /// <summary>
        /// Nullable byte, so a missing status reads as null, not 0.
        /// </summary>
        [DataMember(Name = "Status", IsRequired = false)]
        public byte? Status { get; set; }
    }

    /// <summary>
    /// Name and value pair; both members are optional strings.
    /// </summary>
    [DataContract]
    public class DeviceSetting
    {
        [DataMember(Name = "Value", IsRequired = false)]
        public string Value { get; set; }

        [DataMember(Name = "Name", IsRequired = false)]
        public string Name { get; set; }
    }

    /// <summary>
    /// Only Id is required; the feature name and category may be absent.
    /// </summary>
    [DataContract]
    public class Feature
    {
        [DataMember(Name = "Id", IsRequired = true)]
        public int Id { get; set; }

        [DataMember(Name = "FeatureName", IsRequired = false)]
        public string FeatureName { get; set; }

        [DataMember(Name = "Category", IsRequired = false)]
        public string Category { get; set; }
    }

    /// <summary>
    /// Only Id is required; Application, Name and Description may be absent.
    /// </summary>
    [DataContract]
    public class Role
    {
        [DataMember(Name = "Application", IsRequired = false)]
        public string Application { get; set; }

        [DataMember(Name = "Id", IsRequired = true)]
        public int Id { get; set; }

        [DataMember(Name = "Name", IsRequired = false)]
        public string Name { get; set; }

        [DataMember(Name = "Description", IsRequired = false)]
        public string Description { get; set; }
    }

    /// <summary>
    /// Id, TemplateType, IsDeleted, RecordDate and LastUpdateDate are required, while Value and the
    /// descriptive strings are optional.
    /// </summary>
    [DataContract]
    public class Template
    {
        [DataMember(Name = "Id", IsRequired = true)]
        public int Id { get; set; }

        [DataMember(Name = "Name", IsRequired = false)]
        public string Name { get; set; }

        [DataMember(Name = "Description", IsRequired = false)]
        public string Description { get; set; }

        [DataMember(Name = "Category", IsRequired = false)]
        public string Category { get; set; }

        [DataMember(Name = "Value", IsRequired = false)]
        public string Value { get; set; }

        [DataMember(Name = "TemplateType", IsRequired = true)]
        public int TemplateType { get; set; }

        [DataMember(Name = "IsDeleted", IsRequired = true)]
        public bool IsDeleted { get; set; }

        [DataMember(Name = "RecordDate", IsRequired = true)]
        public DateTimeOffset RecordDate { get; set; }

        [DataMember(Name = "LastUpdateDate", IsRequired = true)]
        public DateTimeOffset LastUpdateDate { get; set; }

        /// <summary>
        /// EventTypeId and DocumentTypeId are nullable ints. DocumentTypes values fit in
        /// DocumentTypeId, but no attribute here validates them.
        /// </summary>
        [DataMember(Name = "EventTypeId", IsRequired = false)]
        public int? EventTypeId { get; set; }

        [DataMember(Name = "DocumentTypeId", IsRequired = false)]
        public int? DocumentTypeId { get; set; }
    }
}

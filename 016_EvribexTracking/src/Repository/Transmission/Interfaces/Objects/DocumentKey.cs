/*
 * A key-only document form marked Obsolete with the error flag set, so any code that names this
 * type fails to compile.
 */
using System;
using System.Runtime.Serialization;
using Evribex.Tracking.Repository.Transmission.Attributes;

namespace Evribex.Tracking.Repository.Transmission.Interfaces.Objects
{
    [DataContract]
    [Obsolete("Unsupported Type in Briveria", true)]
    public class DocumentKey : DocumentBase
    {
        [DataMember(Name = "key", Order = 1)]
        [MaxLength(255)]
        public string Key { get; set; }
    }
}

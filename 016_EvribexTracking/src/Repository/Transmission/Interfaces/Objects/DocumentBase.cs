/*
 * An empty abstract root that lets related-document arrays hold either a Document or a
 * DocumentReference under both serializers.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Interfaces.Objects
{
    [DataContract]
    [KnownType(typeof(Document))]
    [KnownType(typeof(DocumentReference))]
    [JsonPolymorphic]
    [JsonDerivedType(typeof(Document))]
    [JsonDerivedType(typeof(DocumentReference))]
    public abstract class DocumentBase
    {
    }
}

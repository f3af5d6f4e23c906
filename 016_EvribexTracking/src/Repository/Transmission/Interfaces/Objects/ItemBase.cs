/*
 * An empty abstract root for items that registers five subtypes with both DataContractSerializer
 * and System.Text.Json, so collections typed as ItemBase can carry any of them. ItemQuantity
 * derives from it directly and so carries no codes.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Interfaces.Objects
{
    [DataContract]
    [KnownType(typeof(Item))]
    [KnownType(typeof(ItemQuantity))]
    [KnownType(typeof(DeterminedItem))]
    [KnownType(typeof(CommissionedItem))]
    [KnownType(typeof(ScannerSynchronizationItem))]
    [JsonPolymorphic]
    [JsonDerivedType(typeof(Item))]
    [JsonDerivedType(typeof(ItemQuantity))]
    [JsonDerivedType(typeof(DeterminedItem))]
    [JsonDerivedType(typeof(CommissionedItem))]
    [JsonDerivedType(typeof(ScannerSynchronizationItem))]
    public abstract class ItemBase { }
}

/*
 * Pairs a product list with a list of code mappings; either list may be null.
 */
using System.Collections.Generic;
namespace Evribex.Tracking.Repository.Transmission.Messages
{
    public class ProductMessageV2WithMapping
    {
        public List<ProductMessageV2>? Products { get; set; }
        public List<ProductMessageMappingV2>? Mappings { get; set; }
    }
}

using FluentValidation;
using Evribex.Tracking.Contract;
using System.Collections.Generic;
using Evribex.Tracking.Contract.ComplexType;
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Evribex.Tracking.Contract.Event
{
    /// <summary>
    /// This event informs the recipient about the dispatch of goods.
    /// </summary>
    public class StoreDispatchEventRequest : StoreEventItemRequest
    {
        /// <summary>
        /// Gets or sets the documents.
        /// </summary>
        [JsonProperty("documents")]
        [JsonPropertyName("documents")]
        public List<string> Documents { get; set; }
        /// <summary>
        /// Gets or sets the business entities.
        /// </summary>
        [JsonProperty("businessEntities")]
        [JsonPropertyName("businessEntities")]
        public List<BusinessEntityRel> BusinessEntities { get; set; }

        /// <summary>
        /// Dispatch adds optional documents and business entities to the item-event rules.
        /// </summary>
        public class StoreDispatchEventRequestValidator : AbstractValidator<StoreDispatchEventRequest>
        {
            public StoreDispatchEventRequestValidator()
            {
                Include(new StoreEventItemRequestValidator());
                // Lists may be missing; each entity that is present is validated.
                RuleForEach(x => x.BusinessEntities).SetValidator(new BusinessEntityRel.BusinessEntityRelValidator());
                RuleForEach(x => x.Documents).NotEmpty();
            }
        }
    }
}

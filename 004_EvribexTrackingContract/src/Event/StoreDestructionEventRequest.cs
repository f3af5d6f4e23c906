using FluentValidation;
using Evribex.Tracking.Contract;
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Evribex.Tracking.Contract.Event
{
    /// <summary>
    /// This event informs the tracking platform about the destruction of item.
    /// Destruction event should be used after an item has been designated for destruction.
    /// </summary>
    public class StoreDestructionEventRequest : StoreEventItemRequest
    {
        /// <summary>
        /// Destruction adds no fields or rules of its own beyond the common item-event rules.
        /// </summary>
        public class StoreDestructionEventRequestValidator : AbstractValidator<StoreDestructionEventRequest>
        {
            public StoreDestructionEventRequestValidator()
            {
                Include(new StoreEventItemRequestValidator());
            }
        }
    }
}

using FluentValidation;

namespace Evribex.Tracking.Contract.Event
{
    /// <summary>
    /// Request interface for recording robbery of an item or aggregated item.
    /// </summary>
    public class StoreRobberyEventRequest : StoreEventItemRequest
    {
        /// <summary>
        /// A robbery event adds no fields, so it applies only the shared item event rules.
        /// </summary>
        public class StoreRobberyEventRequestValidator : AbstractValidator<StoreRobberyEventRequest>
        {
            /// <summary>
            /// Including the base validator keeps robbery and observation requests under the same
            /// item checks.
            /// </summary>
            public StoreRobberyEventRequestValidator()
            {
                Include(new StoreEventItemRequest.StoreEventItemRequestValidator());
            }
        }
    }
}

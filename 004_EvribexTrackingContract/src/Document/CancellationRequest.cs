/*
 * Defines the request used to cancel a document. It adds no fields to BaseRequest, but its
 * validator runs the base rules and also requires a Key.
 */
using FluentValidation;
using System.Text.Json.Serialization;

namespace Evribex.Tracking.Contract.Document
{
    #region CancellationRequest
    /// <summary>
    /// Request interface for cancellation of the document.
    /// </summary>
    public class CancellationRequest : BaseRequest
    {
        public class CancellationRequestValidator : AbstractValidator<CancellationRequest>
        {
            public CancellationRequestValidator()
            {
                Include(new BaseRequest.BaseRequestValidator());
                // NotEmpty rejects a key that is null, empty or made only of whitespace.
                RuleFor(x => x.Key).NotEmpty();
            }
        }
    }
    #endregion
}

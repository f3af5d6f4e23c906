/*
 * Page view model base that also carries an injected facade service for HTTP calls.
 */
using Microsoft.Extensions.Logging;

namespace Evribex.Tracking.Logistic.Mobile.UI
{
    public abstract class BasePageViewModelWithHttpService : BasePageViewModel
    {
        protected IFacadeService HttpService { get; }

        protected BasePageViewModelWithHttpService(ILogger logger, IFacadeService httpService) : base(logger)
        {
            HttpService = httpService;
        }
    }
}

/*
 * Screen-level wrapper over the navigation service. ViewSynchronizationResult pushes the page
 * mapped to SynchronizationResultViewModel with the default transition.
 */
using System.Threading.Tasks;
using Evribex.Tracking.Logistic.Mobile.Enums;

namespace Evribex.Tracking.Logistic.Mobile.UI
{
    public class Screens : IScreens
    {
        private readonly INavigationService navigationService;

        public Screens(INavigationService navigationService)
        {
            this.navigationService = navigationService;
        }

        public async Task ViewSynchronizationResult()
        {
            await navigationService.Push<SynchronizationResultViewModel>();
        }
    }
}

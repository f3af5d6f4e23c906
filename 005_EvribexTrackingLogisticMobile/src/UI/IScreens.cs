using System.Threading.Tasks;

namespace Evribex.Tracking.Logistic.Mobile.UI
{
    /// <summary>
    /// Screens that services open.
    /// </summary>
    public interface IScreens
    {
        Task ViewSynchronizationResult();
    }
}

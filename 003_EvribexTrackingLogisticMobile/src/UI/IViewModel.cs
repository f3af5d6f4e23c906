namespace Evribex.Tracking.Logistic.Mobile.UI
{
    /// <summary>
    /// Marks the view models that have a page of their own.
    /// </summary>
    public interface IViewModel
    {
    }
}

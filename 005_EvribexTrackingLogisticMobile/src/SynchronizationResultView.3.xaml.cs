using Evribex.Tracking.Logistic.Mobile.ViewModels;
using Evribex.Tracking.Logistic.Mobile.Views;
using Newtonsoft.Json;
using ObservableComputations;
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evribex.Tracking.Logistic.Mobile
{
    public partial class SynchronizationResultView : BaseContentPage
    {
    }
}

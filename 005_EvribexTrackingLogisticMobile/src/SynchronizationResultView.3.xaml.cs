using Evribex.Tracking.Logistic.Mobile.Ctes;
using Evribex.Tracking.Logistic.Mobile.ViewModels;
using Evribex.Tracking.Logistic.Mobile.Views;
using Evribex.Tracking.Logistic.Model;
using Newtonsoft.Json;
using ObservableComputations;
using ObservableComputations.ExtentionMethods;
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evribex.Tracking.Logistic.Mobile
{
    public partial class SynchronizationResultView : BaseContentPage
    {
    }
}

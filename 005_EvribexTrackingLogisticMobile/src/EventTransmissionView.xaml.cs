/*
 * A page whose layout comes from compiled XAML markup, and which chooses the Back option for its
 * base page's go-back behaviour.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Evribex.Tracking.Logistic.Mobile;
using Evribex.Tracking.Logistic.Mobile.Views;
using Evribex.Tracking.Logistic.Mobile.Enums;

namespace Evribex.Tracking.Logistic.Mobile
{
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class EventTransmissionView : BaseContentPage
    {
        public EventTransmissionView ()
        {
            // Creates the controls declared in the paired XAML; they cannot be used before this
            // call.
            InitializeComponent();
        }

        protected override GoBackBehaviour GoBackBehaviour => GoBackBehaviour.Back;
    }
}

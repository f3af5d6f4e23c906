/*
 * A popup panel that is placed in an enclosing AbsoluteLayout just below its RelatedElement. Its
 * bounds are set just before IsVisible changes while it is hidden, so it takes the element's
 * current position each time it is shown. RelatedElement must be set before then, because its
 * Bounds are read.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evribex.Tracking.Logistic.Mobile.Controls.EventList
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EventListTypeFilterPopUp : StackLayout
    {
        public static readonly BindableProperty RelatedElementProperty = BindableProperty.Create(
            propertyName: "RelatedElement",
            returnType: typeof(VisualElement),
            declaringType: typeof(Frame),
            defaultValue: default(VisualElement),
             defaultBindingMode: BindingMode.OneWay,
            propertyChanged: RelatedElementPropertyChanged);

        public VisualElement RelatedElement
        {
            get => (VisualElement)GetValue(RelatedElementProperty);
            set => SetValue(RelatedElementProperty, value);
        }
        public EventListTypeFilterPopUp()
        {
            InitializeComponent();
        }

        protected override void OnPropertyChanging([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanging(propertyName);
            // IsVisible still holds the old value here, so false means the popup is going from
            // hidden to shown.
            if (propertyName == IsVisibleProperty.PropertyName && !IsVisible)
            {
                AbsoluteLayout.SetLayoutFlags(this, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.SizeProportional);
                // X 0.5 centers the popup, and the width 0.95 and height 0.7 are fractions of the
                // layout, while Y is absolute. For example, an element bottom of 120 puts the
                // popup's top at 125.
                AbsoluteLayout.SetLayoutBounds(this, new Rectangle(0.5, RelatedElement.Bounds.Bottom+5, 0.95, 0.7));
            }
        }

        private static void RelatedElementPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is EventListTypeFilterPopUp context)
            {

            }
        }
    }
}

/*
 * Draws a round carousel indicator: a 24-unit frame whose fill shows completion (green or red)
 * around an 18-unit disabled button whose fill shows the active state (black or white). A tap
 * recognizer is attached only while the binding context is a DynamicPropertiesViewModel. Each tap
 * is passed on through the Tapped event with the bullet as sender.
 */
namespace Evribex.Tracking.Logistic.Mobile.Controls.DynamicProperties
{
    using System;
    using Xamarin.Forms;

    public class CarouselBullet : Frame
    {

        #region Fields
        private readonly Button _insideButton;
        private TapGestureRecognizer _tapGestureRecognizer;
        /// <summary>
        /// This is the view model the current recognizer was attached for; while it is set,
        /// OnBindingContextChanged removes that recognizer before adding a new one.
        /// </summary>
        private DynamicPropertiesViewModel _prevContext;

        private bool _completed;
        private bool _isActive;
        #endregion

        #region Properties
        /// <summary>
        /// Setting this recolors the outer frame at once; the constructor sets the same color from
        /// its argument without going through this setter.
        /// </summary>
        public bool Completed
        {
            get => _completed;
            set
            {
                _completed = value;
                BackgroundColor = _completed ? Color.Green : Color.Red;
            }
        }

        public bool IsActive
        {
            get => _isActive;
            set
            {
                _isActive = value;
                _insideButton.BackgroundColor = _isActive ? Color.Black : Color.White;
            }
        }
        public event EventHandler Tapped;
        #endregion

        #region Constructor
        public CarouselBullet(bool completed)
        {
            _completed = completed;

            HasShadow = false;

            Padding = new Thickness(0);
            VerticalOptions = LayoutOptions.Center;
            HorizontalOptions = LayoutOptions.Center;
            Margin = new Thickness(7, 0, 7, 0);
            // A size of 24 with a corner radius of 12 makes the frame a circle; the inner button
            // of 18 with radius 9 leaves a 3-unit ring of the completion color around it.
            HeightRequest = 24;
            WidthRequest = 24;
            CornerRadius = 12;
            BackgroundColor = _completed ? Color.Green : Color.Red;

            _insideButton = new Button()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 18,
                WidthRequest = 18,
                CornerRadius = 9,
                BackgroundColor = Color.White,
                BorderColor = Color.White,
                BorderWidth = 3,
                IsEnabled = false
            };

            Content = _insideButton;

        }
        #endregion

        #region Methods

        private void CarouselBulletTapped(object sender, EventArgs e)
        {
            Tapped?.Invoke(this, e);
        }

        /// <summary>
        /// Removing the old recognizer first keeps repeated context changes from stacking
        /// recognizers that would each raise Tapped. A context of another type ends with no
        /// recognizer, and a null context also forgets the previous view model.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (_prevContext != null && _tapGestureRecognizer != null)
            {
                _tapGestureRecognizer.Tapped -= CarouselBulletTapped;
                GestureRecognizers.Remove(_tapGestureRecognizer);
                _tapGestureRecognizer = null;
            }

            if (BindingContext is DynamicPropertiesViewModel context)
            {
                _tapGestureRecognizer = new TapGestureRecognizer();
                _tapGestureRecognizer.Tapped += CarouselBulletTapped;
                GestureRecognizers.Add(_tapGestureRecognizer);
                _prevContext = context;
            }

            if (BindingContext == null)
            {
                _prevContext = null;
            }
        }

        #endregion

    }
}

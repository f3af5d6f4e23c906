/*
 * Shows one round bullet per expected PIN character and fills them in black as characters are
 * entered. PinCharacterCount sets how many bullets exist, and ProvidedCharacters sets how many are
 * filled. Changing the count rebuilds the bullet buttons and resets the filled count to zero.
 * Changing the filled count only recolours the existing bullets.
 */
using Xamarin.Forms.Xaml;

namespace Evribex.Tracking.Logistic.Mobile.Controls.PinLogin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class CodeBulletsView : Xamarin.Forms.StackLayout
    {
        /// <summary>
        /// Default of 4 decides how many bullets the constructor builds before any binding is
        /// applied.
        /// </summary>
        public static readonly Xamarin.Forms.BindableProperty PinCharacterCountProperty =
            Xamarin.Forms.BindableProperty.Create(
                propertyName: "PinCharacterCount",
                returnType: typeof(int),
                declaringType: typeof(CodeBulletsView),
                defaultValue: 4,
                defaultBindingMode: Xamarin.Forms.BindingMode.OneWay,
                propertyChanged: PinCharacterCountChanged);

        /// <summary>
        /// TwoWay, so the reset to 0 made in PinCharacterCountChanged flows back to a bound source.
        /// </summary>
        public static readonly Xamarin.Forms.BindableProperty ProvidedCharactersProperty =
            Xamarin.Forms.BindableProperty.Create(
                propertyName: "ProvidedCharacters",
                returnType: typeof(int),
                declaringType: typeof(CodeBulletsView),
                defaultValue: 0,
                defaultBindingMode: Xamarin.Forms.BindingMode.TwoWay,
                propertyChanged: ProvidedCharactersChanged);

        private Xamarin.Forms.Button[] bullets;

        public int PinCharacterCount
        {
            get => (int)GetValue(PinCharacterCountProperty);
            set => SetValue(PinCharacterCountProperty, value);
        }

        public int ProvidedCharacters
        {
            get => (int)GetValue(ProvidedCharactersProperty);
            set => SetValue(ProvidedCharactersProperty, value);
        }

        public CodeBulletsView()
        {
            InitializeView();
        }

        private void InitializeView()
        {
            Children.Clear();
            // Disabled buttons are used only as drawn circles: with a side of 20 and a corner
            // radius of 10, each one renders round.
            bullets = new Xamarin.Forms.Button[PinCharacterCount];
            for (int i = 0; i < bullets.Length; i++)
            {
                bullets[i] = new Xamarin.Forms.Button
                {
                    HeightRequest = 20,
                    WidthRequest = 20,
                    CornerRadius = 10,
                    BorderWidth = 2,
                    BackgroundColor = Xamarin.Forms.Color.White,
                    BorderColor = Xamarin.Forms.Color.Black,
                    IsEnabled = false
                };
                Children.Add(bullets[i]);
            }
        }

        /// <summary>
        /// Bullets below ProvidedCharacters are black and the rest white. For example, 2 of 4 gives
        /// black, black, white, white. A value at or above the count fills every bullet, and zero
        /// or below fills none.
        /// </summary>
        private void UpdateBullets()
        {
            // Guards calls made before InitializeView has created the array.
            if (bullets == null)
            {
                return;
            }

            int i = 0;
            foreach (var bullet in bullets)
            {
                bullet.BackgroundColor = Xamarin.Forms.Color.White;
                if (i < ProvidedCharacters)
                {
                    bullet.BackgroundColor = Xamarin.Forms.Color.Black;
                }
                i++;
            }
        }

        private static void PinCharacterCountChanged(Xamarin.Forms.BindableObject bindable, object oldValue,
            object newValue)
        {
            var control = bindable as CodeBulletsView;
            if (control != null)
            {
                 control.InitializeView();
                // The new bullets start white anyway, so the reset mainly clears the bound value.
                control.ProvidedCharacters = 0;
            }
        }

        private static void ProvidedCharactersChanged(Xamarin.Forms.BindableObject bindable, object oldValue,
            object newValue)
        {
            var control = bindable as CodeBulletsView;
            if (control != null)
            {
                control.UpdateBullets();
            }
        }
    }
}

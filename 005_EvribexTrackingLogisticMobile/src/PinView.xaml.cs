/*
 * A content view whose AnimateBullets method shakes the PinBullets element sideways with shrinking
 * swings, then returns it to rest.
 */
namespace Evribex.Tracking.Logistic.Mobile {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using System;
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class PinView : global::Xamarin.Forms.ContentView {
        
        public PinView() {
            this.InitializeComponent();
        }

        /// <summary>
        /// Animating bullets offset.
        /// </summary>
        public async System.Threading.Tasks.Task AnimateBullets() {
            var bulletsView = this.PinBullets;
            // Each awaited TranslateTo finishes before the next starts, so seven 50 ms moves swing
            // 15, 10, then 5 units each way, about 350 ms in total.
            await bulletsView.TranslateTo(-15, 0, 50);
            await bulletsView.TranslateTo(15, 0, 50);
            await bulletsView.TranslateTo(-10, 0, 50);
            await bulletsView.TranslateTo(10, 0, 50);
            await bulletsView.TranslateTo(-5, 0, 50);
            await bulletsView.TranslateTo(5, 0, 50);
            // Ending at 0,0 restores the resting offset, so a repeated call starts from rest.
            await bulletsView.TranslateTo(0, 0, 50);
        }
    }
}

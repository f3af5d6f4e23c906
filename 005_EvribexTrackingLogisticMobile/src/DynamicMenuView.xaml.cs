/*
 * Menu view that runs a tapped list entry's own command, but only when that command reports it can
 * run.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evribex.Tracking.Logistic.Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DynamicMenu : ContentView
    {
        public DynamicMenu()
        {
            InitializeComponent();
        }

        private void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            var item = (sender as ListView).SelectedItem as DynamicMenuItem;
            // The ListView itself is the parameter for both the check and the call.
            if (item.Command.CanExecute(sender))
            {
                item.Command.Execute(sender);
            }
        }
    }
}

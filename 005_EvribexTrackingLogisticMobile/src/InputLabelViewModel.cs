/*
 * Read-only label field. Its display text is passed through GetTranslatedValueFromResource and,
 * when the scan operation context has a selected product item code, followed by that code on its
 * own line. It neither loads values nor validates.
 */
using System;
using Evribex.Tracking.Logistic.Mobile.ViewModels;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class InputLabelViewModel : Input
    {
        string _display = string.Empty;

        private readonly CrossScanOperationContext scanOperationcontext;

        public InputLabelViewModel()
        {
            // Resolved once at construction, so the label reads whichever context instance
            // DependencyService returned at that time.
            scanOperationcontext = Xamarin.Forms.DependencyService.Resolve<CrossScanOperationContext>();
        }

        public string LabelDisplay
        {
            get
            {
                return this._display;
            }
            set
            {
                this._display = GetTranslatedValueFromResource(value);
                if (scanOperationcontext.ProductSelectionItemCode != null)
                {
                    // The item code is appended each time LabelDisplay is set, using the selection
                    // current at that moment.
                    this._display += Environment.NewLine + scanOperationcontext.ProductSelectionItemCode.ItemCode + Environment.NewLine;
                }


                RaiseCurrentPropertyChanged(nameof(LabelDisplay));
            }
        }

        public override void ApplyValidation(bool force)
        {
            
        }

        public override void SetValue(object value)
        {
        }
    }
}

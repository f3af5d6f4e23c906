/*
 * Holds the full dotted resource names of the JSON templates, one string constant per template; a
 * lookup by these strings finds a template only if the name matches exactly.
 */
namespace Evribex.Tracking.Logistic.Mobile.Templates
{
    public class TemplateConstants
    {
        public const string MASTER_CASE_TEMPLATE = "Evribex.Tracking.Logistic.Mobile.Data.Templates.MasterCase.template.json";
        /// <summary>
        /// Reprint variant of the master case template, kept as a separate resource.
        /// </summary>
        public const string MASTER_CASE_REPRINT_TEMPLATE = "Evribex.Tracking.Logistic.Mobile.Data.Templates.MasterCase.Reprint.template.json";
        public const string CARTON_TEMPLATE = "Evribex.Tracking.Logistic.Mobile.Data.Templates.Carton.template.json";
        public const string PALLET_TEMPLATE = "Evribex.Tracking.Logistic.Mobile.Data.Templates.Pallet.template.json";
        public const string RETURNDISPATCH_TEMPLATE = "Evribex.Tracking.Logistic.Mobile.Data.Templates.ReturnEditDispatch.template.json";
        public const string PRODUCTSELECTION_TEMPLATE = "Evribex.Tracking.Logistic.Mobile.Data.Templates.ProductSelection.template.json";
        public const string PRODUCTSELECTIONOPTIONAL_TEMPLATE = "Evribex.Tracking.Logistic.Mobile.Data.Templates.ProductSelectionOptional.template.json";
    }
}

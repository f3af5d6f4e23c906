namespace Evribex.Tracking.Logistic.Mobile.Enums
{
    /// <summary>
    /// The categories of printer templates, named as the templates synchronized from the server name them.
    /// </summary>
    public enum PrinterTemplateCategories
    {
        None,
        Sscc,
        Carton,
        MasterCase,
        Pallet,
        Text,
        Gln
    }
}

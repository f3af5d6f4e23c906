/*
 * Declares the response for storing delivery notes; it adds nothing to Response.
 */
namespace Evribex.Tracking.Contract.Document
{
    #region StoreDeliveryNotesResponseData
    public class StoreDeliveryNotesResponse : Response
    {

    }
    #endregion
}

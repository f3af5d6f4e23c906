/*
 * Declares the response for storing a dispatch advice; it adds nothing to Response.
 */
namespace Evribex.Tracking.Contract.Document
{
    #region StoreDispatchAdviceResponse
    public class StoreDispatchAdviceResponse : Response
    {

    }
    #endregion
}

/*
 * Response returned after storing a sales order; adds nothing to Response.
 */
namespace Evribex.Tracking.Contract.Document
{
    public class StoreSalesOrderResponse : Response
    {
    }
}

/*
 * Outcomes of master data handling; Success is its only value.
 */
namespace Evribex.Tracking.Logistic.Mobile.Enums
{
    public enum MasterDataStatus
    {
        Success,
    }
}

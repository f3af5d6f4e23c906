/*
 * Reports the master-data status of a root object; the check returns Success for every input
 * without reading it.
 */
using Evribex.Tracking.Logistic.Mobile.Enums;

namespace Evribex.Tracking.Logistic.Mobile.Common
{
    public static class DynamicPropertiesModelValidator
    {
        public static MasterDataStatus CheckForMasterData(RootObject inputsRootObject)
        {
            return MasterDataStatus.Success;
        }
    }
}

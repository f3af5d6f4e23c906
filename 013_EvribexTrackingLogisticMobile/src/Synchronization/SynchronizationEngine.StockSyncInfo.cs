/*
 * Reads the one stock synchronization record from a Realm database, or supplies a blank one when
 * none is stored.
 */
using System.Linq;
using Acr.UserDialogs;
using AutoMapper;
using Evribex.Tracking.Logistic.Mobile.Helpers;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Repository.Transmission.Interfaces.Messages;
using Evribex.Tracking.Repository.Transmission.Interfaces.Objects;
using Evribex.Tracking.Repository.Transmission.Messages;
using HEventTypeDescriptor = Evribex.Tracking.Logistic.Mobile.HEventTypeDescriptor;
using HItemTypeDescriptor = Evribex.Tracking.Logistic.Mobile.HItemTypeDescriptor;
using HSsccCode = Evribex.Tracking.Logistic.Transmissions.HSsccCode;

namespace Evribex.Tracking.Logistic.Mobile.Synchronization
{
    public partial class SynchronizationEngine
    {
		internal static RStockSyncInfo GetStockSyncInfo(Realms.Realm stockRealm)
		{
			// SingleOrDefault throws if the realm holds more than one RStockSyncInfo. With none,
			// it returns a new object that is not added to the realm here, so changes to it are
			// not stored unless it is added.
			return stockRealm.All<RStockSyncInfo>().SingleOrDefault() ?? new RStockSyncInfo();
		}
    }
}

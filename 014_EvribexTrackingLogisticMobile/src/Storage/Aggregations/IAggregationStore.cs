/*
 * Store contract for aggregation data: it finds the top-level aggregation event for an item code,
 * with or without its children, and lists the aggregations waiting to be synced.
 */
using System;
using System.Collections.Generic;

using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Repository.Transmission.Interfaces.Messages;

namespace Evribex.Tracking.Logistic.Mobile.Storage.Aggregations
{
	[Obsolete]
	public interface IAggregationStore
	{
		Event FindTopLevelAggregationEvent(string itemCode, bool withChildren);
		List<AggregationEvent> GetAggregationsToSync();	
	}
}

/*
 * Checks that the validator found for StoreGenericEventRequest accepts a complete request and
 * reports one error per fault. Request builds a fresh valid request each call, so the faulty copy
 * can be changed without touching the valid one.
 */
using System;
using System.Collections.Generic;
using Evribex.Tracking.Contract.ComplexType;
using Evribex.Tracking.Contract.Event;
using Evribex.Tracking.Contract.Helpers;
using Xunit;

namespace Evribex.Tests.Tracking
{
    public class ContractTests
    {
        private static StoreGenericEventRequest Request() => new StoreGenericEventRequest
        {
            Key = "EV1",
            EventType = "Aggregation",
            EventDateTime = DateTimeOffset.UtcNow,
            ScanningPoint = new ScanningPoint { Code = "DEV1" },
            Coordinates = new Coordinates { Latitude = 45.5f, Longitude = 9.2f },
            BusinessEntities = new List<BusinessEntityRel>
            {
                new BusinessEntityRel { Keys = new List<string> { "urn:evribex:be:sc:A.1" }, Relation = "scanninglocation" }
            },
            Items = new List<Item> { new SerializedItem { MachineReadableCode = "0104012345678901" } }
        };

        [Fact]
        public void Request_is_checked_by_its_validator()
        {
            var validator = ValidationHelper.FindValidator<StoreGenericEventRequest>();
            Assert.True(validator.Validate(Request()).IsValid);

            var bad = Request();
            // Three separate faults follow: a missing key, a latitude of 100, beyond the ±90 a
            // latitude can take, and an item without a machine-readable code; the count of 3
            // expects one error each.
            bad.Key = null;
            bad.Coordinates.Latitude = 100;
            bad.Items.Add(new SerializedItem());
            var result = validator.Validate(bad);
            Assert.False(result.IsValid);
            Assert.Equal(3, result.Errors.Count);
        }
    }
}

/*
 * Pulls three kinds of master data from the server facade into the local Realm database: code
 * formats, business entities with their links, and products with their mappings. Each method asks
 * for records changed since a stored watermark and upserts what arrives inside one write
 * transaction. It then advances the watermark on the single RDevice row and adds counts to the
 * context's summary. The code-format pull returns quietly when the facade gives null. The
 * business-entity and product pulls log and throw on null. Device watermarks are written in the
 * same transaction as the data they cover.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evribex.Tracking.Logistic.Mobile.Helpers;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.Storage;
using Microsoft.Extensions.Logging;
using Realms;

namespace Evribex.Tracking.Logistic.Mobile.Synchronization
{
    public partial class SynchronizationEngine
    {
        private async System.Threading.Tasks.Task PullCodeFormats(SynchronizationContext context)
        {
            using (var realm = await Realm.GetInstanceAsync())
            {
                RDevice device;
                List<HCodeFormat> receivedData;

                // Single() throws unless exactly one RDevice exists, and that row holds every
                // watermark this class reads and writes.
                device = realm.All<RDevice>().Single();
                // Only code formats changed since the last stored date are requested, so an empty
                // answer means nothing new and the date stays unchanged. The next date is the time
                // of this request, so a change made while it runs is asked for again.
                var requestDate = DateTimeOffset.UtcNow;
                receivedData = await facade.GetCodeFormats(device.LastCodeFormatDate);
                if (receivedData == null || !receivedData.Any())
                {
                    return;
                }

                using (var tran = await realm.BeginWriteExAsync())
                {
                    foreach (var cd in receivedData)
                    {
                        // The primary key is built from the id and the country, so formats without
                        // a country are skipped. They still count in the summary below: 5 received
                        // with 1 lacking a country stores 4 and reports 5.
                        if (cd.IsoCountryCode != null)
                        {
                            RCodeFormat tmp = new RCodeFormat
                            {
                                Pk = RCodeFormat.BuildKey(cd.CodeFormatId, cd.IsoCountryCode),
                                IsoCountryCode = cd.IsoCountryCode,
                                CodeFormatId = cd.CodeFormatId,
                                RegularExpression = cd.RegularExpression,
                                IsDeleted = cd.IsDeleted
                            };
                            // Adding with update set to true upserts by Pk, so a known format is
                            // overwritten, including its IsDeleted flag. Deletions arrive as
                            // flagged rows rather than removals.
                            realm.Add(tmp, true);
                        }
                    }

                    context.SynchronizationResult.AppendToSummary(string.Format(Properties.Resources.Synchronization_SummaryPackCodeFormatsNewIn, receivedData.Count));
                    // The date is set inside the transaction, so it is only stored together with
                    // the formats.
                    device.LastCodeFormatDate = requestDate;

                    tran.Commit();
                }
            }
        }

        private async System.Threading.Tasks.Task PullBusinessEntities(SynchronizationContext context)
        {
            // The date and tags come from the context, not the device row, so the caller must load
            // them first.
            var businessEntityMessage = await facade.GetDeviceBusinessEntities(context.LastServerBusinessEntityDate, context.LastServerBusinessEntityTags);
            if (businessEntityMessage == null)
            {
                logger.LogError("SynchronizeEngine:Synchronize Error receiving BusinessEntities from the BackEnd!");
                // Throwing stops the caller's sequence instead of treating a failed call as "no
                // changes".
                throw new Exception("Error receiving BusinessEntities from the BackEnd!");
            }

            var realm = await Realm.GetInstanceAsync();

            try
            {
                //ensure that our virtual route is there
                var vRouteCount = await BusinessEntitiesStore.EnsureVirtualRouteExists(realm);

                //if there are no business entities we're done
                if (businessEntityMessage.BusinessEntities == null
                    || !businessEntityMessage.BusinessEntities.Any())
                {
                    // The virtual route has already been ensured at this point, but the date and
                    // tags stay unchanged.
                    return;
                }

                using (var tran = await realm.BeginWriteExAsync())
                {
                    // The two device settings are read once per pull and passed to every entity's
                    // cleanup step.
                    var synchronizationSetting = new BusinessEntitiesProcessControl()
                    {
                        AllowsSyncDestWithoutFIDSetting = appContext.DeviceSettings.AllowsSyncDestWithoutFID,
                        AllowsSyncSoldToNoEOIDSetting = appContext.DeviceSettings.AllowsSyncSoldToNoEOID
                    };

                    foreach (var be in businessEntityMessage.BusinessEntities)
                    {
                        // A null Code, Name or SystemCode is replaced with a fixed default. Every
                        // stored entity is marked active.
                        var add = new RBusinessEntity
                        {
                            Id = be.Id,
                            BusinessEntityTypeId = be.BusinessEntityTypeId,
                            Code = be.Code ?? "Default",
                            Name = be.Name ?? "Default Name",
                            Address1 = be.Address1,
                            Address2 = be.Address2,
                            City = be.City,
                            Zip = be.Zip,
                            IsoCountryCode = be.Country,
                            SystemCode = be.SystemCode ?? "BRIVERIA",
                            Gln = be.Gln,
                            IsDeleted = be.IsDeleted,
                            Flags = be.Flags,
                            LastUpdateDate = be.LastUpdateDate,
                            Tags = be.Tags,
                            IsActive = true                               //Now we are making default active, true on new business entities.
                        };
                        // Properties whose key is null are dropped before the entity's property
                        // list is replaced.
                        add.Properties.ResetContent(be.Properties?.Where(p => (p.Key != null)).Select(p => new RProperty { Name = p.Key, Value = p.Value }));
                        // The object returned by the cleanup is what gets upserted, not
                        // necessarily the one built above.
                        add = add.CleanUnsuitableBusinessEntity(synchronizationSetting);

                        realm.Add(add, true);
                    }

                    // The watermark is the newest LastUpdateDate received, not the request time.
                    // Entities updated at 10:00 and 10:05 make the next request start from 10:05.
                    // Max is safe here because an empty list returned earlier.
                    context.LastServerBusinessEntityDate = businessEntityMessage.BusinessEntities.Max(p => p.LastUpdateDate);
                    // Missing tags are stored as an empty string rather than null.
                    context.LastServerBusinessEntityTags = businessEntityMessage.LastSynchronizationTags ?? string.Empty;

                    var device = realm.All<RDevice>().Single();
                    device.LastServerBusinessEntityDate = context.LastServerBusinessEntityDate;
                    device.LastServerBusinessEntityTags = context.LastServerBusinessEntityTags;

                    var newBusinessEntities = businessEntityMessage.BusinessEntities.Count(b => !b.IsDeleted);
                    // The message is added when new entities or created virtual routes exist, but
                    // it shows only the entity count. With 0 entities and 1 route, it reports 0.
                    if (newBusinessEntities + vRouteCount > 0)
                    {
                        context.SynchronizationResult.AppendToSummary(string.Format(Properties.Resources.Synchronization_SummaryBusinessEntitiesIn, newBusinessEntities));
                    }

                    var oldBusinessEntities = businessEntityMessage.BusinessEntities.Count(b => b.IsDeleted);
                    if (oldBusinessEntities > 0)
                    {
                        context.SynchronizationResult.AppendToSummary(string.Format(Properties.Resources.Synchronization_SummaryBusinessEntitiesOldIn, oldBusinessEntities));
                    }

                    // Links are requested in full, without a date, and compared against every
                    // local entity inside the open transaction.
                    var links = await facade.GetBusinessEntityLinks();
                    var local = realm.All<RBusinessEntity>().ToListHackP1();

                    //update all changed/added linking
                    foreach (var target in from left in local
                                           join bel in links on left.Id equals bel.BusinessEntityId into gj
                                           let gl = gj.Select(bel => bel.LinkedBusinessEntityId).ToList()
                                           let existingLinkedIds = left.LinkedBusinessEntities.Select(lb => lb.Id).ToList()
                                           let removed = existingLinkedIds.Except(gl).ToList()
                                           let added = gl.Except(existingLinkedIds).ToList()
                                           where removed.Any() || added.Any()
                                           select new { left, added, removed })
                    {
                        // The group join gives each local entity its full server-side link list.
                        // An entity missing from the links loses all of its links. With existing
                        // {2,3} and server {3,4}, 2 is removed here and 4 is added below.
                        foreach (var r in target.left.LinkedBusinessEntities.Where(b => target.removed.Any(r => r == b.Id)).ToList())
                        {
                            target.left.LinkedBusinessEntities?.Remove(r);
                        }

                        // Added ids are resolved only against local entities, so an id with no
                        // local entity is not linked.
                        var add = local?.Where(l => target.added.Any(r => r == l.Id));
                        var le = target.left.LinkedBusinessEntities;
                        le?.AddRange(add);
                    }

                    // Entities, watermarks and link changes are committed together. The realm is
                    // disposed in the finally block whether or not this point is reached.
                    tran.Commit();
                }
            }
            finally
            {
                realm?.Dispose();
            }
        }

        private async System.Threading.Tasks.Task PullProducts(SynchronizationContext context)
        {
            // Only one product watermark is sent, and it covers both products and mappings.
            var productMessage = await facade.GetDeviceProducts(context.LastServerProductDate);
            if (productMessage == null)
            {
                logger.LogError("SynchronizeEngine:Synchronize Error receiving Products from the BackEnd!");
                throw new Exception("Error receiving Products from the BackEnd!");
            }

            // Nothing is written if either list is null or both are empty. One empty list still
            // lets the other be processed.
            if ((productMessage.Products == null || productMessage.Mappings == null || (productMessage.Products.Count + productMessage.Mappings.Count) == 0))
            {
                return;
            }

            var realm = await Realm.GetInstanceAsync();

            try
            {
                using (var tran = await realm.BeginWriteExAsync())
                {
                    var singleRealmDevice = realm.All<RDevice>().Single();

                    if (productMessage.Products.Count > 0)
                    {
                        // Products set the watermark to their newest date. Mappings below may
                        // raise it but never lower it.
                        context.LastServerProductDate = productMessage.Products.Max(p => p.LastUpdateDate);
                        // Each product is mapped and upserted by primary key, so re-sent products
                        // overwrite stored ones.
                        foreach (var added in productMessage.Products.Select(p => EntityMapper.Map<RProduct>(p, null)).ToList())
                            realm.Add(added, true);

                        singleRealmDevice.LastServerProductDate = context.LastServerProductDate;

                        // Only products with a positive ProductId are counted, and each
                        // CustomerCode and ProductCode pair counts once. Three rows where two
                        // share a pair report 2.
                        var newProduct = productMessage.Products.Where(p => p.ProductId > 0)
                            .GroupBy(k => new { k.CustomerCode, k.ProductCode }).Count();
                        if (newProduct > 0)
                        {
                            context.SynchronizationResult.AppendToSummary(string.Format(Properties.Resources.Synchronization_SummaryProductsNewIn, newProduct));
                        }
                    }

                    if (productMessage.Mappings.Count > 0)
                    {
                        var lastProdMapDate = productMessage.Mappings.Max(m => m.LastUpdateDate);
                        // A single date covers both lists. Products up to 10:00 and mappings up to
                        // 10:07 store 10:07 as the next starting point.
                        if (lastProdMapDate > context.LastServerProductDate)
                        {
                            context.LastServerProductDate = lastProdMapDate;
                        }

                        foreach (var added in productMessage.Mappings.Select(pm => EntityMapper.Map<RProductMapping>(pm, null)).ToList())
                        {
                            realm.Add(added, true);
                        }

                        // The device is updated again so that it picks up the later mapping date.
                        singleRealmDevice.LastServerProductDate = context.LastServerProductDate;

                        //update the summary
                        context.SynchronizationResult.AppendToSummary(string.Format(Properties.Resources.Synchronization_SummaryProductMappingsNewIn, productMessage.Mappings.Count));
                    }

                    // Products, mappings and the device watermark are committed together. The
                    // context date, however, was already changed in memory before this point.
                    tran.Commit();
                }
            }
            finally
            {
                realm?.Dispose();
            }
        }
    }
}

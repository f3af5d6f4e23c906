/*
 * Fetches product definitions from the server by SKU list or by single product code, stores the
 * returned products and product mappings in the local Realm, and hands back the stored products.
 * Both public resolve methods check connectivity, call the facade service, then pass the reply to
 * StoreProductAndMapping. That method writes on the shared UI realm when running on the main
 * thread, or on a fresh instance from the gate otherwise. In auto-resolve mode, error popups get a
 * close delay of 3000 instead of 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evribex.Tracking.Logistic.Mobile.Helpers;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.Properties;
using Evribex.Tracking.Logistic.Mobile.UI;
using Microsoft.Extensions.Logging;
using Realms;
using Serilog;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class ProductResolver : IDisposable
    {
        private readonly IFacadeService httpService;
        private readonly IFormsInteractionService formsInteractionService;
        private readonly RealmGate realmGate;
        private readonly Realm realm;
        private readonly ILogger<ProductResolver> logger;

        public ProductResolver(
            IFacadeService httpService,
            IFormsInteractionService formsInteractionService,
            RealmGate realmGate,
            ILogger<ProductResolver> logger)
        {
            this.httpService = httpService;
            this.formsInteractionService = formsInteractionService;
            this.realmGate = realmGate;
            this.logger = logger;
            this.realm = realmGate.MainUiRealm;
        }

        /// <summary>
        /// Only the dictionary keys are sent to the server; the decimal values are not used here.
        /// Null or empty input returns an empty list without touching the network.
        /// </summary>
        public async Task<List<RProduct>> ResolveProductBySku(Dictionary<string, decimal> undeterminedSKUs, bool autoResolveMode)
        {
            var closePopupDelay = 0;
            if (autoResolveMode)
            {
                closePopupDelay = 3000;
            }

            var resolvedProducts = new List<RProduct>();
            if (undeterminedSKUs == null || !undeterminedSKUs.Any())
            {
                return resolvedProducts;
            }

            try
            {
                // When offline, a message box is queued on the main thread and an empty list is
                // returned instead of throwing.
                if (!NetworkService.IsConnected())
                {
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        formsInteractionService.MessageBox(Resources.MessageBox_ErrorTitle, Resources.AutoComplete_DeviceOffline,
                            Resources.Button_Close, closePopupDelay);
                    });
                    return resolvedProducts;
                }

                //HTTP Call
                var productMessage = await httpService.ResolveProductBySkuV2(undeterminedSKUs.Keys.ToArray());
                if (productMessage != null)
                {
                    foreach (var prd in await StoreProductAndMapping(productMessage))
                    {
                        // A product whose ProductId is already in the result is skipped, so two
                        // entries sharing an id yield one product.
                        if (resolvedProducts.Any(p => p.ProductId == prd.ProductId)) continue;
                        resolvedProducts.Add(prd);
                    }
                }

                return resolvedProducts;
            }
            catch (Exception ex)
            {
                // Every failure on this path is logged and rethrown; no popup is shown.
                logger.LogWarning(ex, "InputAutoCompleteViewModel.ResolveProductBySku");
                throw;
            }
        }

        /// <summary>
        /// Writes products and mappings in one transaction and returns the mapped products in reply
        /// order; a null reply returns an empty list.
        /// </summary>
        private async Task<IList<RProduct>> StoreProductAndMapping(Repository.Transmission.Messages.ProductMessageV2WithMapping productMessage)
        {
            var ret = new List<RProduct>();
            if (productMessage == null)
            {
                return ret;
            }

            // Missing lists are replaced by empty ones so the Count checks below cannot hit null.
            productMessage.Mappings ??= new List<Repository.Transmission.Messages.ProductMessageMappingV2>();
            productMessage.Products ??= new List<Repository.Transmission.Messages.ProductMessageV2>();
            var doOnUiThread = Xamarin.Essentials.MainThread.IsMainThread;
            // Realm instances are bound to the thread that opened them, so off the main thread a
            // separate instance is awaited from the gate.
            var r = doOnUiThread ? realm : await realmGate.GetInstanceAsync();
            Transaction txn = null;

            try
            {
                // If a write is already open on this instance, no new transaction is started, and
                // committing is left to whoever opened it.
                if (!r.IsInTransaction)
                {
                    txn = r.BeginWrite();
                }

                if (productMessage.Products.Count > 0)
                {
                    foreach (var product in productMessage.Products.Select(p => p.Map<RProduct>()).ToList())
                    {
                        // Passing true upserts: an object whose primary key already exists is
                        // overwritten rather than duplicated.
                        r.Add(product, true);
                        ret.Add(product);
                    }
                }

                if (productMessage.Mappings.Count > 0)
                {
                    foreach (var mapping in productMessage.Mappings.Select(pm => pm.Map<RProductMapping>()).ToList())
                    {
                        r.Add(mapping, true);
                    }
                }

                txn?.Commit();
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the caller still receives whatever
                // products were added to ret before the failure.
                logger.LogError(ex, "StoreProductAndMapping failed.");
            }
            finally
            {
                txn?.Dispose();
                // Only the instance obtained from the gate is disposed; the shared UI realm stays
                // open for later calls.
                if (!Xamarin.Essentials.MainThread.IsMainThread)
                {
                    r.Dispose();
                }
            }

            return ret;
        }

        /// <summary>
        /// Unlike the SKU path, being offline returns null with no popup, and a reply without
        /// products also returns null; otherwise the first stored product is returned.
        /// </summary>
        public async Task<RProduct> ResolveProduct(string productCode, bool autoResolveMode, bool throwException = false)
        {
            var closePopupDelay = 0;
            if (autoResolveMode)
            {
                closePopupDelay = 3000;
            }

            //null check done
            if (string.IsNullOrEmpty(productCode))
            {
                return null;
            }

            try
            {
                if (!NetworkService.IsConnected())
                {
                    return null;
                }

                var productMessage5 = await httpService.ResolveProductV2(productCode);
                if (productMessage5 == null || productMessage5.Products == null || !productMessage5.Products.Any()) return null;

                return (await StoreProductAndMapping(productMessage5)).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "InputAutoCompleteViewModel.ResolveProduct");
                // With throwException set, the caller handles the error; otherwise an error popup
                // is queued on the main thread and null is returned.
                if (throwException)
                {
                    throw;
                }

                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    formsInteractionService.MessageBox(Resources.MessageBox_ErrorTitle, Resources.AutoComplete_ResolveProductError + " " + Resources.RequestSSCC_ContactAdministrator,
                        Resources.Button_Close, closePopupDelay);
                });
                return null;
            }
        }

        public void Dispose()
        {
        }
    }
}

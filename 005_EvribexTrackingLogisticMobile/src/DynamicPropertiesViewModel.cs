/*
 * Handles barcode scans on the dynamic properties screen and turns the picking lists carried by a
 * dynamic barcode into document quantities. A scan event has its code cleaned and passed to
 * ProcessScannedCode. The result drives scanner feedback and, if auto-jump is enabled, a move to
 * the next screen. ProcessDeliveryNoteProducts looks up picking product codes in a local Realm
 * store and records alternate-code mappings. It hands unknown codes to the product resolver, then
 * either builds a delivery note from the quantities or adds a serialized product list to the
 * updated input fields. Shared view state (OrderInfoMode, ProcessingDeliveryNoteProducts, picking
 * text and color) is set on entry and restored in finally.
 */
using Device = Xamarin.Forms.Device;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Evribex.Tracking.Logistic.Mobile.Application;
using Evribex.Tracking.Logistic.Mobile.Communication;
using Evribex.Tracking.Logistic.Mobile.Helpers;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.Properties;
using Evribex.Tracking.Logistic.Mobile.UI;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Realms;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile
{
    public partial class DynamicPropertiesViewModel : BaseOperationViewModel, IDisposable
    {
        /// <summary>
        /// Being an async void event handler, it catches every exception itself so none escapes to
        /// the event source.
        /// </summary>
        private async void Scanner_OnScanEvent(object sender, CodeScanCompletedEventArgs e)
        {
            try
            {
                // Cancelled scans and empty codes do nothing here, but the scanner is still
                // stopped at the end.
                if (e?.Status != CodeScanCompletedStatus.Cancelled && !string.IsNullOrEmpty(e?.Code))
                {
                    var scannedCode = e?.Code.RemoveSpecialCharacters();
                    ScannerNotificationType scannerNotificationType = await ProcessScannedCode(scannedCode);
                    // The notification type returned by processing selects the feedback the
                    // scanner gives, together with the context's single and double scan settings.
                    Scanner.Notify(scannerNotificationType, ApplicationContext.ScannerNotification, ApplicationContext.DoubleScanNotfication);

                    if (ApplicationContext.AutoJumpToNextScreen)
                    {
                        // A missing InputsRootObject counts as invalid, so auto-advance happens
                        // only when inputs exist, validate, and the mode is not a generate-label
                        // operation.
                        if ((InputsRootObject?.IsValid() ?? false) && !ScanMode.IsGenerateLabelOperation())
                        {
                            DoNextCommand();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, nameof(DynamicPropertiesViewModel) + ":OnScanEvent");
                // The error box shows the raw scanned code so the user can see what failed; 3000
                // is passed as the box's timeout argument.
                UIService.MessageBox(Resources.MessageBox_ErrorTitle, Resources.Scan_InvalidCodeBody + "\n" + e.Code, Resources.Button_Close, 3000);
            }

            // Reached after success, ignored scans and handled errors alike, so scanning always
            // ends once per event.
            Scanner.StopScanning();
        }

        /// <summary>
        /// Does nothing when the barcode has no picking data; updatedInputFields may be null, in
        /// which case no input field is appended.
        /// </summary>
        private async Task ProcessDeliveryNoteProducts(DynamicBarcode dynamicBarcode, List<Input> updatedInputFields)
        {
            if (dynamicBarcode.picking != null)
            {
                // These flags and the cleared missing-information marker hold for the whole run;
                // the finally block resets OrderInfoMode and ProcessingDeliveryNoteProducts.
                OrderInfoMode = false;
                ProcessingDeliveryNoteProducts = true;
                PickingInformationFontColor = System.Drawing.Color.Black;

                pickingInformationMissing = false;

                // Maps product codes with no local match to their summed quantity; alternate codes
                // are entered with zero so they are only resolution candidates.
                Dictionary<string, decimal> undeterminedProductsWithQuantities = new Dictionary<string, decimal>();
                try
                {
                    List<RDocQuantity> updatedDocumentQuantityProducts = new List<RDocQuantity>();
                    // If any picking item carries a product code the product-code path runs;
                    // otherwise the GTIN path is considered.
                    if (dynamicBarcode.picking.Any(p => p.Any(pi => pi.pc != null)))
                    {
                        foreach (List<PickingDefinition> progressiveDataProducts in dynamicBarcode.picking)
                        {
                            // Only the first entry of each inner list supplies code and quantity;
                            // empty lists and null codes are skipped.
                            if (!progressiveDataProducts.Any()) continue;
                            string productCode = progressiveDataProducts[0].pc;
                            decimal quantity = progressiveDataProducts[0].q;

                            if (productCode == null) continue;

                            // A Realm instance is opened per picking list and disposed in the
                            // inner finally, even when a lookup throws.
                            Realm realm = await DependencyService.Resolve<RealmGate>().GetInstanceAsync();

                            try
                            {
                                // Matching is case-insensitive and ignores products flagged as
                                // deleted.
                                List<RProduct> knownProducts = realm.All<RProduct>().Where(x => x.ProductCode.Equals(productCode, StringComparison.OrdinalIgnoreCase) && !x.IsDeleted).ToList();

                                // undetermined product(s) with alternative idents from pallet label
                                var dataMatrixIdentifiers = (progressiveDataProducts)[0].alt;

                                if (dataMatrixIdentifiers != null)
                                {
                                    foreach (string altProductCode in dataMatrixIdentifiers)
                                    {
                                        var mapping = new RProductMapping
                                        {
                                            Key = RProductMapping.BuildKey(productCode, altProductCode, "Briveria"),
                                            MasterProductCode = productCode,
                                            AlternateProductCode = altProductCode,
                                            LastUpdateDate = DateTime.Now
                                        };
                                        // The second argument true lets Add update an existing
                                        // object instead of failing on it.
                                        realm.Write(() => realm.Add(mapping, true));

                                        // An alternate code is queued once, and only when no live
                                        // local product has that code.
                                        if (!realm.All<RProduct>().Where(x => x.ProductCode.Equals(altProductCode, StringComparison.OrdinalIgnoreCase) && !x.IsDeleted).ToList().Any() && undeterminedProductsWithQuantities.All(s => s.Key != altProductCode))
                                        {
                                            undeterminedProductsWithQuantities.Add(altProductCode, decimal.Zero);
                                        }

                                    }
                                }

                                if (!knownProducts.Any())
                                {
                                    // the initial product is unknown, too
                                    if (!undeterminedProductsWithQuantities.Any(s => s.Key == productCode))
                                    {
                                        // Unknown master codes accumulate quantity, e.g. two lists
                                        // with code A and quantities 2 and 3 give A = 5.
                                        undeterminedProductsWithQuantities.Add(productCode, quantity);
                                    }
                                    else
                                    {
                                        undeterminedProductsWithQuantities[productCode] += quantity;
                                    }
                                }
                                else
                                {
                                    // the initial product is known
                                    AddDocumentQuantity(updatedDocumentQuantityProducts, quantity, knownProducts);
                                }
                            }
                            finally
                            {
                                realm?.Dispose();
                            }

                        }
                    }
                    else
                    {
                        // The GTIN path only applies when a delivery note is to be created; it
                        // copies gtin, alt and q into fresh definitions, dropping other fields.
                        if (dynamicBarcode.picking.Any(p => p.Any(pi => pi.gtin != null)) && dynamicBarcode.CreateDeliveryNote)
                        {
                            List<PickingDefinition> productList = new List<PickingDefinition>();
                            IEnumerable<PickingDefinition> productRelevant = dynamicBarcode.picking.SelectMany(p => p.Where(p2 => p2.gtin != null).Select(pi => new PickingDefinition() { gtin = pi.gtin, alt = pi.alt, q = pi.q }));
                            productList.AddRange(productRelevant);

                            // Null members are left out of the JSON written into the
                            // GtinQuantities input.
                            var settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
                            string output = JsonConvert.SerializeObject(productList, settings);
                            // The input key is compared case-insensitively by upper-casing both
                            // sides.
                            Input GtinQuantitiesInput = InputsRootObject?.Categories.SelectMany(c => c.Inputs).Where(i => i.Key.ToUpper() == "GtinQuantities".ToUpper()).FirstOrDefault();
                            if (GtinQuantitiesInput != null && updatedInputFields != null)
                            {
                                GtinQuantitiesInput.SetValue(output);
                                updatedInputFields.Add(GtinQuantitiesInput);
                            }
                        }
                    }

                    if (undeterminedProductsWithQuantities.Any())
                    {
                        // At least one undetermined product exists => resolve it (may bring up product search window)
                        List<RProduct> prds = await productResolver.ResolveProductBySku(undeterminedProductsWithQuantities, true);
                        // A null resolver result is treated as an empty list, so every queued code
                        // then falls into the unknown loop below.
                        if (prds == null)
                        {
                            prds = new List<RProduct>();
                        }

                        foreach (KeyValuePair<string, decimal> undeterminedPrd in undeterminedProductsWithQuantities)
                        {
                            // Zero-quantity entries, such as alternate codes, never add a document
                            // quantity even when resolved.
                            decimal quantity = decimal.Zero;
                            // Calculate undetermined quantity.
                            if (prds.Any(p => p.ProductCode.Equals(undeterminedPrd.Key, StringComparison.OrdinalIgnoreCase)))
                            {
                                quantity += undeterminedPrd.Value;
                                if (quantity > decimal.Zero)
                                {
                                    AddDocumentQuantity(updatedDocumentQuantityProducts, quantity, prds.Where(p => p.ProductCode.Equals(undeterminedPrd.Key, StringComparison.OrdinalIgnoreCase)).ToList());
                                }
                            }
                        }

                        // Codes the resolver did not return are reported only if they carry
                        // quantity; zero-quantity alternates are dropped silently.
                        foreach (KeyValuePair<string, decimal> undeterminedProduct in undeterminedProductsWithQuantities.Where(u => !prds.Any(p => p.ProductCode.Equals(u.Key, StringComparison.OrdinalIgnoreCase))))
                        {
                            if (undeterminedProduct.Value > decimal.Zero)
                            {
                                Logger.LogInformation(nameof(DynamicPropertiesViewModel) + ":" + nameof(ProcessDeliveryNoteProducts) + " with picking information Product is not known! Skip it. {PRODCTCODE}", undeterminedProduct.Key);
                                PickingInformationFontColor = System.Drawing.Color.Red;
                                // Unknown products still add their quantity, and the red color and
                                // missing flag signal incomplete picking information.
                                AddUnknownDocumentQuantity(updatedDocumentQuantityProducts, undeterminedProduct.Value);
                                pickingInformationMissing = true;
                            }
                        }
                    }

                    if (dynamicBarcode.CreateDeliveryNote)
                    {
                        // The document input may be absent, in which case null is passed to
                        // CreateDeliveryNote.
                        var inputProperty = updatedInputFields?.FirstOrDefault(p => p.Key == "document");
                        CreateDeliveryNote(inputProperty, updatedDocumentQuantityProducts);
                    }
                    else
                    {
                        // Without a delivery note, all picking definitions from every list are
                        // flattened and serialized into an input field.
                        Input GtinQuantitiesInput = SerializeProductList(dynamicBarcode.picking.SelectMany(x => x));
                        if (GtinQuantitiesInput != null && updatedInputFields != null)
                        {
                            updatedInputFields.Add(GtinQuantitiesInput);
                        }
                    }

                    // The success text reports the number of picking lists, not items, and is used
                    // only when no quantity entry has the product code Unknown.
                    if (updatedDocumentQuantityProducts.Count(dq => dq.ProductCode == "Unknown") == 0)
                    {
                        PickingInformation = string.Format(Resources.ScanPrepare_ProcessingDynamicBarcodeResult, dynamicBarcode.picking.Count());
                    }
                    else
                    {
                        PickingInformation = Resources.ScanPrepare_ProcessingDynamicBarcodeUnknownResult;
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, nameof(DynamicPropertiesViewModel) + ".Barcode:" + nameof(ProcessDeliveryNoteProducts));
                    // The message box is posted to the main thread because after the awaits this
                    // code may be running elsewhere.
                    Device.BeginInvokeOnMainThread(() => UIService.MessageBox(Resources.MessageBox_ErrorTitle, Resources.AutoComplete_ResolveProductError + " " + Resources.RequestSSCC_ContactAdministrator, Resources.Button_Close, 0));
                    PickingInformationFontColor = System.Drawing.Color.Red;
                    PickingInformation = Resources.ScanPrepare_ProcessingDynamicBarcodeError;
                }
                finally
                {
                    // Runs on success and failure, so the screen always leaves the processing
                    // state.
                    OrderInfoMode = true;
                    ProcessingDeliveryNoteProducts = false;
                }
            }
        }
    }
}

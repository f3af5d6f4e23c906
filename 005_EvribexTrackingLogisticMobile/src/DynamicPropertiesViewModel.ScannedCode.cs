/*
 * Routes one scanned string to the screen inputs it should fill. In product-selection mode the
 * scan is handed off at once. Otherwise the code is first looked up through the resolver. If it is
 * not a known item, it is decoded and tried as a current dynamic barcode, then as a legacy one,
 * then as a customer-specific one, and finally typed into the current scan field target. Each
 * branch builds a list of inputs that goes to HandleUpdatedInput, while a null list or a disabled
 * document number input yields NotIdentified.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Evribex.Tracking.Logistic.Mobile.Common;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Helpers;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.Properties;
using DynamicBarcode = Evribex.Tracking.Logistic.Mobile.Model.DynamicBarcode;
using MobileConstants = Evribex.Tracking.Logistic.Mobile.Constants;
using Newtonsoft.Json;
using Microsoft.Extensions.Logging;
using Evribex.Tracking.Logistic.Mobile.UI;

namespace Evribex.Tracking.Logistic.Mobile
{
    public partial class DynamicPropertiesViewModel : BaseOperationViewModel, IDisposable
    {
        public delegate void CategoryStatusChanged(object sender, CategoryStatusEventArgs e);

        public async Task<ScannerNotificationType> HandleScannedCode(string scannedCode)
        {
            // Empty or null scans return the enum's default value and are never logged.
            if (string.IsNullOrEmpty(scannedCode))
                return default(ScannerNotificationType);

            // Product selection skips logging and every decoding step below.
            if (this.ScanMode.IsProductSelectionOperation())
                return await ProcessForProductSelection(scannedCode);

            ExceptionsHelper.GetInstance()
                .LogCategoryToScanInformation($"Handle code \"{scannedCode}\"", nameof(LogCategory.ScanningInput));

            var codeResolver = this.resolver.ResolveCode(scannedCode);

            // A resolver hit counts as known only when its ItemType is above zero; otherwise the
            // code goes through barcode decoding.
            var isKnownCode = (codeResolver != null) && ((ItemType)codeResolver.ItemType > 0);
            var dynamicBarcodes = (List<Dictionary<string, string>>)null;
            // Keeps the raw scan, because scannedCode may be replaced by its decoded form below
            // and the customer parser must see the original text.
            var customerDynamicBarcode = scannedCode;

            // lets first check if valid code
            if (!isKnownCode)
            {
                scannedCode = DynamicBarcodeHandler.TryToDecode(scannedCode);
                dynamicBarcodes = DynamicBarcodeHandler.DetermineDynamicBarcode(scannedCode);
            }

            // this is still legacy now not supported in favor of AI
            DynamicBarcode oldVerisonDynamicBarcode = null;
            // The legacy format is tried only when the current format found nothing, and the
            // customer format only after both have failed.
            if (!isKnownCode && dynamicBarcodes == null)
            {
                oldVerisonDynamicBarcode = DynamicBarcodeHandler.DetermineOldDynamicBarcode(scannedCode);
            }

            if (!isKnownCode && dynamicBarcodes == null && oldVerisonDynamicBarcode == null)
            {
                oldVerisonDynamicBarcode = ProcessCustomerDynamicBarcodes(customerDynamicBarcode);
            }

            // si no se detecto ningun tipo de barcode entonces la opcion final consiste en ingresar el codigo en el textbox que escaneamos con el scanner
            if (dynamicBarcodes == null && oldVerisonDynamicBarcode == null && this._scanFieldTarget == null && !isKnownCode)
                return ScannerNotificationType.NotIdentified;
            else
            {
                //  ver cada barcode en si esta bien decodificado y validar los datos.

                var inputs = (List<Input>)null;

                // Typed-in fallback, used only when no barcode format matched and the target field
                // is enabled.
                if (dynamicBarcodes == null && oldVerisonDynamicBarcode == null && this._scanFieldTarget != null && this._scanFieldTarget.Enabled)
                {
                    // Strips whatever cleanScannedCodeRegex matches before the value is written
                    // into the field.
                    scannedCode = cleanScannedCodeRegex.Replace(scannedCode, String.Empty);

                    if (!this._scanFieldTarget.Enabled)
                        return ScannerNotificationType.NotIdentified; 

                    this._scanFieldTarget.SetValue(scannedCode);

                    inputs = new List<Input> { this._scanFieldTarget };

                    // An autocomplete target that already has a selected option also becomes the
                    // suggestion context, so that option is selected on this view model too.
                    if (this._scanFieldTarget is InputAutoCompleteViewModel autoCompleteEntryTarget)  // pickear opcion si viene, por que se busco ya por mds en codebars
                    {
                        var option = autoCompleteEntryTarget.SelectedOptionItem;

                        if (option is not null)
                        {
                            this._suggestionBindingContext = autoCompleteEntryTarget;
                            this.SelectedOptionItem = option;
                        }
                    }
                }
                else if (dynamicBarcodes != null && dynamicBarcodes.Any())
                {
                    // Barcode data is refused while a document number input exists but is
                    // disabled.
                    if (this._documentNumberInput != null && !this._documentNumberInput.Enabled)
                        return ScannerNotificationType.NotIdentified;

                    // Merges every decoded dictionary into one map with upper-cased keys and drops
                    // null values, e.g. [{lot: A}, {qty: 5, x: null}] gives {LOT: A, QTY: 5}; a
                    // key repeated across dictionaries, or differing only in case, makes
                    // ToDictionary throw.
                    var concepts = dynamicBarcodes.SelectMany(p => p)
                        .Where(p => p.Value != null)
                        .ToDictionary(p => p.Key.ToUpper(), p => p.Value.ToString());
                    inputs = PopulateScreenFromDynamicBarcode(concepts);
                    if (inputs == null)
                        return ScannerNotificationType.NotIdentified;
                }
                else if (oldVerisonDynamicBarcode != null && !oldVerisonDynamicBarcode.properties.IsNullOrEmpty())
                {
                    if (this._documentNumberInput != null && !this._documentNumberInput.Enabled)
                        return ScannerNotificationType.NotIdentified;

                    var concepts = oldVerisonDynamicBarcode.properties.SelectMany(p => p)
                        .Where(p => p.Value != null)
                        .ToDictionary(p => p.Key.ToUpper(), p => p.Value.ToString());
                    inputs = PopulateScreenFromDynamicBarcode(concepts);

                    // Check for quantities
                    if (oldVerisonDynamicBarcode.quantities != null && oldVerisonDynamicBarcode.quantities.Any())
                    {
                        // Quantities are added even when the properties produced no inputs, so an
                        // empty list is created first.
                        if (inputs == null)
                            inputs = new List<Input>();
                        var quantityInputs = PopulateScreenFromDynamicBarcodeQuantities(oldVerisonDynamicBarcode.quantities);
                        if (quantityInputs != null)
                            inputs.AddRange(quantityInputs);
                    }

                    // Check for pickings
                    if (oldVerisonDynamicBarcode.picking != null && oldVerisonDynamicBarcode.picking.Any())
                    {
                        // Looks for an active delivery note matching the document number input's
                        // current value; when none exists, the barcode's products are processed
                        // and the app's working delivery note, if any, is shown instead.
                        var deliveryNote = DocumentExtensions.FindActiveDeliveryNote(OperationContext.Realm, this._documentNumberInput?.PayloadValue?.ToString(), this.ScanMode);
                        if (deliveryNote is not null)
                        {
                            this.PopulateDocumentSelection(deliveryNote);
                        }
                        else
                        {
                            await ProcessDeliveryNoteProducts(oldVerisonDynamicBarcode, inputs);

                            if (AppContext.WorkingDeliveryNote is not null)
                            {
                                this.PopulateDocumentSelection(AppContext.WorkingDeliveryNote);
                            }
                        }
                    }

                    // Checked after picking handling, so the delivery note work above still runs
                    // even when this scan ends as NotIdentified.
                    if (inputs == null)
                        return ScannerNotificationType.NotIdentified;
                }
                else if (codeResolver != null)
                {
                    // Last option: fill inputs from the resolved item.
                    inputs = PopulateScreenFromItemCode(codeResolver);
                    if (inputs == null)
                        return ScannerNotificationType.NotIdentified;
                }

                // Every branch that produced inputs, including the typed-in field, ends here.
                return HandleUpdatedInput(inputs);
            }
        }
    }
}

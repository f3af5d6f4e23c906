/*
 * Builds the placeholder-to-value maps that drive label printing. Each LabelProperty holds the
 * encoded barcode, a copy count and the text for each template tag. SSCC labels get a fixed set of
 * braced keys filled straight from the arguments. Carton, case and pallet labels first compose GS1
 * element strings from the document's properties. Those strings and other derived values are
 * appended to a copy of the document's property list, which GenerateLabelProperties then uses to
 * resolve each tag matched in the template. Property lookups take the first name match, ignoring
 * case, so the order in which entries are added decides which value wins.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Evribex.Tracking.Logistic.Mobile.Application;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Helpers;
using Evribex.Tracking.Logistic.Mobile.Model;

namespace Evribex.Tracking.Logistic.Mobile.Printer
{
    public class LabelProperty
    {
        internal static double lastSsccCodeGeneration = 0;

        /// <summary>
        /// Keys are the tag strings exactly as matched in the template. GenerateLabelProperties
        /// replaces this whole dictionary with the tags it resolved.
        /// </summary>
        public Dictionary<string, string> BarcodeProperties { get; set; } = new Dictionary<string, string>();
        public string Barcode { get; set; }
        public int Copies { get; set; } = 1;

        /// <summary>
        /// Makes one label per SSCC code, in the order given; an empty codes array gives an empty
        /// list. Every label gets the same nine keys, so a template can rely on each being present:
        /// a missing product, GTIN or unit count becomes empty or "-" rather than being left out.
        /// companyPrefix must not be null, since ToString is called on it.
        /// </summary>
        public static List<LabelProperty> GenerateSsccLabelProperties(
            string companyPrefix,
            int copies,
            RProduct palletProduct,
            string palletGtin,
            int? palletChildrenCount,
            LegalMarks? legalMark,
            params ISscc[] codes)
        {
            List<LabelProperty> result = new List<LabelProperty>();
            foreach (ISscc code in codes)
            {
                LabelProperty labelProperty = new LabelProperty
                {
                    Barcode = code.Code,
                    BarcodeProperties = new Dictionary<string, string>(),
                    Copies = copies
                };

                labelProperty.BarcodeProperties.Add("{HUMAN}", code.HumanCode);
                // Stamped in local time at the moment each label is built, so labels from one call
                // can differ by a second.
                labelProperty.BarcodeProperties.Add("{TIMESTAMP}", DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"));
                labelProperty.BarcodeProperties.Add("{BARCODE}", code.Code);
                labelProperty.BarcodeProperties.Add("{COMPANY}", companyPrefix.ToString());

                // Product text is blanked when there is no product, when its ProductId is -1, or
                // when it equals the id held at index 1 of Constants.MixedProductIds.
                if (palletProduct != null && palletProduct.ProductId != -1 &&
                    palletProduct.ProductId != Constants.MixedProductIds[1])
                {
                    labelProperty.BarcodeProperties.Add("{PRODUCTCODE}", palletProduct.ProductCode);
                    labelProperty.BarcodeProperties.Add("{PRODUCTDESC}", palletProduct.Description);
                }
                else
                {
                    labelProperty.BarcodeProperties.Add("{PRODUCTCODE}", string.Empty);
                    labelProperty.BarcodeProperties.Add("{PRODUCTDESC}", string.Empty);
                }

                if (palletGtin != null && palletGtin != string.Empty)
                {
                    labelProperty.BarcodeProperties.Add("{GTIN}", palletGtin);
                }
                else
                {
                    labelProperty.BarcodeProperties.Add("{GTIN}", "-");
                }

                // A count of zero or less prints "-" just like a missing one: 48 prints "48",
                // while 0 prints "-".
                if (palletChildrenCount.HasValue && palletChildrenCount > 0)
                {
                    labelProperty.BarcodeProperties.Add("{UNITSPALLET}", palletChildrenCount.ToString());
                }
                else
                {
                    labelProperty.BarcodeProperties.Add("{UNITSPALLET}", "-");
                }

                // This is the same conversion the carton, case and pallet builders store as a
                // "LegalMark" property, which the {TTT} tag can fall back to.
                labelProperty.BarcodeProperties.Add("{LEGALMARK}", LegalMark.ConvertLegalMark(legalMark));

                result.Add(labelProperty);
            }

            return result;
        }

        /// <summary>
        /// Resolves each tag matched in the template to a string and returns a label whose Barcode
        /// is itemCode. A tag with no matching property, or whose special case doesn't apply, gets
        /// an empty string, so every distinct tag ends up in the dictionary. When barcodeProperties
        /// is null, every lookup yields null and every tag maps to empty, except
        /// {BARCODELINEHEIGHT}, which depends only on itemCode.
        /// </summary>
        internal static LabelProperty GenerateLabelProperties(
            IApplicationContext appContext,
            string itemCode,
            MatchCollection labelTemplateTags,
            List<RProperty> barcodeProperties,
            int copies)
        {
            Dictionary<string, string> barcodeProps = new Dictionary<string, string>();
            LabelProperty labelProperty = new LabelProperty { Barcode = itemCode, Copies = copies };
            foreach (var tag in labelTemplateTags)
            {
                string key = tag.ToString();

                string templateKey = key.Replace("{", "").Replace("}", ""); //parse out barcode variables like {DATE}

                RProperty itemProperty; //will be used to retrieve a property with specified name from barcode properties and auxiliary lookups

                var barcodeValue = string.Empty;
                // Cases match the exact tag text, so case matters here even though property names
                // are compared ignoring case. A tag such as "{gtin}" falls to the default branch
                // and reads the gtin property raw.
                switch (tag.ToString())
                {
                    // Raw value of the "product" property. The cases below split this same value
                    // around its first two characters and its first dot.
                    case "{PRODUCTCODE}":
                        RProperty productCodeProp = barcodeProperties?.FirstOrDefault(dp =>
                            dp.Name.Equals("product", StringComparison.OrdinalIgnoreCase));
                        if (productCodeProp != null && productCodeProp.Value != null)
                            barcodeValue = productCodeProp.Value;
                        break;
                    case "{TELVETIACODEHUMAN}":
                        itemProperty = barcodeProperties?.FirstOrDefault(dp =>
                            dp.Name.Equals(templateKey, StringComparison.OrdinalIgnoreCase));
                        if (itemProperty != null)
                        {
                            // Offsets count the spaces already inserted, so the value becomes
                            // groups of three: "ABCDEFGHIJKL" becomes "ABC DEF GHI JKL". A value
                            // shorter than nine characters is kept as it is.
                            barcodeValue = itemProperty.Value?.Length >= 9
                                ? itemProperty.Value.Insert(3, " ").Insert(7, " ").Insert(11, " ")
                                : itemProperty.Value ?? string.Empty;
                        }

                        break;
                    // Unlike {GTIN}, this keeps the gtin value exactly as stored.
                    case "{GTINHUMAN}":
                        RProperty gtinHumanProp = barcodeProperties?.FirstOrDefault(dp =>
                            dp.Name.Equals("gtin", StringComparison.OrdinalIgnoreCase));
                        if (gtinHumanProp != null && gtinHumanProp.Value != null)
                            barcodeValue = gtinHumanProp.Value;
                        break;
                    case "{GTIN}":
                        itemProperty = barcodeProperties?.FirstOrDefault(dp =>
                            dp.Name.Equals("gtin", StringComparison.OrdinalIgnoreCase));
                        // A missing or empty gtin leaves the tag empty. The fourteen-zero value is
                        // kept as it is, and any other value goes through
                        // Helper.RemoveLeadingZero.
                        if (itemProperty != null && !string.IsNullOrEmpty(itemProperty.Value))
                        {
                            if (itemProperty.Value.Equals("00000000000000"))
                            {
                                barcodeValue = itemProperty.Value;
                            }
                            else
                            {
                                barcodeValue = Helper.RemoveLeadingZero(itemProperty.Value);
                            }
                        }

                        break;
                    // An existing TTT property decides alone: "true" in any case gives "TTT", and
                    // anything else gives an empty string. Only when that property is absent or
                    // null does the tag fall back to the LegalMark value that the carton, case and
                    // pallet builders add.
                    case "{TTT}":
                        itemProperty = barcodeProperties?.FirstOrDefault(dp =>
                            dp.Name.Equals(templateKey, StringComparison.OrdinalIgnoreCase));
                        if (itemProperty != null && itemProperty.Value != null)
                        {
                            barcodeValue = itemProperty.Value.Equals("true", StringComparison.OrdinalIgnoreCase) ? "TTT" : "";
                        }
                        else
                        {
                            itemProperty = barcodeProperties?.FirstOrDefault(dp =>
                                dp.Name.Equals("LegalMark", StringComparison.OrdinalIgnoreCase));
                            if (itemProperty != null && itemProperty.Value != null)
                            {
                                barcodeValue = itemProperty.Value;
                            }
                        }

                        break;
                    case "{PRODUCTTYPE}":
                        RProperty productTypeProp = barcodeProperties?.FirstOrDefault(dp =>
                            dp.Name.Equals("product", StringComparison.OrdinalIgnoreCase));
                        // Needs more than two characters. "Mixed" in any case gives "MX", and
                        // anything else gives its first two characters, so "AB123.45" gives "AB".
                        // Values of one or two characters give an empty string.
                        if (productTypeProp != null && !string.IsNullOrEmpty(productTypeProp.Value) &&
                            productTypeProp.Value.Length > 2)
                        {
                            barcodeValue = productTypeProp.Value.Equals("Mixed",
                                StringComparison.InvariantCultureIgnoreCase)
                                ? "MX"
                                : productTypeProp.Value.Substring(0, 2);
                        }
                        else
                        {
                            barcodeValue = string.Empty;
                        }

                        break;
                    case "{PRODUCTNUMBER}":
                        itemProperty = barcodeProperties?.FirstOrDefault(dp =>
                            dp.Name.Equals("product", StringComparison.OrdinalIgnoreCase));
                        if (itemProperty != null &&
                            !string.IsNullOrEmpty(itemProperty.Value) &&
                            !itemProperty.Value.Equals("Mixed",
                                StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Takes the text between the two-character prefix and the first dot.
                            // In "AB123.45" the dot is at index 5, so endIndex is 3 and the result
                            // is "123". With no dot, or a dot before index 2, the length goes
                            // negative, Substring throws and the catch uses the whole value. A dot
                            // at index 2 gives an empty string.
                            try
                            {
                                var endIndex = itemProperty.Value.IndexOf(".") - 2;
                                barcodeValue = itemProperty.Value.Substring(2, endIndex);
                            }
                            catch
                            {
                                barcodeValue = itemProperty.Value;
                            }
                        }

                        break;
                    case "{PRODUCTVARIANT}":
                        itemProperty = barcodeProperties?.FirstOrDefault(dp =>
                            dp.Name.Equals("product", StringComparison.OrdinalIgnoreCase));
                        // Unlike {PRODUCTNUMBER}, "Mixed" isn't excluded here; since it has no
                        // dot, it gives an empty string.
                        if (itemProperty != null && !string.IsNullOrEmpty(itemProperty.Value))
                        {
                            var startIndex = itemProperty.Value.IndexOf(".");

                            if (startIndex > -1)
                            {
                                // Keeps the dot, so "AB123.45" gives ".45". The value needs at
                                // least two characters after the dot, because Substring throws
                                // otherwise and nothing here catches it.
                                barcodeValue = itemProperty.Value.Substring(startIndex, 3);
                            }
                            else
                            {
                                barcodeValue = string.Empty;
                            }
                        }

                        break;

                    case "{PRODUCTVARIANTONLY}":
                        itemProperty = barcodeProperties?.FirstOrDefault(dp =>
                            dp.Name.Equals("product", StringComparison.OrdinalIgnoreCase));
                        if (itemProperty != null && !string.IsNullOrEmpty(itemProperty.Value))
                        {
                            var startIndex = itemProperty.Value.IndexOf(".");

                            if (startIndex > -1)
                            {
                                // Same position as {PRODUCTVARIANT} but without the dot, so
                                // "AB123.45" gives "45". The same two-character requirement
                                // applies.
                                barcodeValue = itemProperty.Value.Substring(startIndex + 1, 2);
                            }
                            else
                            {
                                barcodeValue = string.Empty;
                            }
                        }

                        break;
                    // The product property is treated as a product code. The description comes
                    // from the first RProduct in the app's Realm whose ProductCode matches
                    // ignoring case, and is upper-cased. An unknown code gives an empty string,
                    // and each description tag runs its own lookup.
                    case "{PRODUCTDESC}":
                        itemProperty = barcodeProperties?.FirstOrDefault(dp =>
                            dp.Name.Equals("product", StringComparison.OrdinalIgnoreCase));
                        if (itemProperty != null && !string.IsNullOrEmpty(itemProperty.Value))
                        {
                            string productCode = itemProperty.Value;

                            barcodeValue = appContext.Realm.All<RProduct>()
                                .FirstOrDefault(p => p.ProductCode.Equals(productCode, StringComparison.OrdinalIgnoreCase))?
                                .Description?.ToUpper() ?? string.Empty;
                        }

                        break;

                    // The three numbered tags share SplitProductDescription's wrapping and, unlike
                    // {PRODUCTDESC}, keep the description's stored case.
                    case "{PRODUCTDESC1}":
                        itemProperty = barcodeProperties?.FirstOrDefault(dp =>
                            dp.Name.Equals("product", StringComparison.OrdinalIgnoreCase));
                        if (itemProperty != null && !string.IsNullOrEmpty(itemProperty.Value))
                        {
                            string productCode = itemProperty.Value;

                            barcodeValue = SplitProductDescription(appContext.Realm.All<RProduct>()
                                .FirstOrDefault(p => p.ProductCode.Equals(productCode, StringComparison.OrdinalIgnoreCase))?.Description, 1);
                        }

                        break;
                    case "{PRODUCTDESC2}":
                        itemProperty = barcodeProperties?.FirstOrDefault(dp =>
                            dp.Name.Equals("product", StringComparison.OrdinalIgnoreCase));
                        if (itemProperty != null && !string.IsNullOrEmpty(itemProperty.Value))
                        {
                            string productCode = itemProperty.Value;

                            barcodeValue = SplitProductDescription(appContext.Realm.All<RProduct>()
                                .FirstOrDefault(p => p.ProductCode.Equals(productCode, StringComparison.OrdinalIgnoreCase))?.Description, 2);
                        }

                        break;
                    case "{PRODUCTDESC3}":
                        itemProperty = barcodeProperties?.FirstOrDefault(dp =>
                            dp.Name.Equals("product", StringComparison.OrdinalIgnoreCase));
                        if (itemProperty != null && !string.IsNullOrEmpty(itemProperty.Value))
                        {
                            string productCode = itemProperty.Value;

                            barcodeValue = SplitProductDescription(appContext.Realm.All<RProduct>()
                                .FirstOrDefault(p => p.ProductCode.Equals(productCode, StringComparison.OrdinalIgnoreCase))?.Description, 3);
                        }

                        break;
                    case "{PRODDATE}":
                        try
                        {
                            itemProperty = barcodeProperties?.FirstOrDefault(dp =>
                            dp.Name.Equals("prodDate", StringComparison.OrdinalIgnoreCase));

                            // Values shorter than ten characters are skipped before parsing. The
                            // "o" format needs the full round-trip pattern, so a value that
                            // doesn't match throws and the catch leaves the tag empty. The offset
                            // is dropped and only the date part is printed, as dd.MM.yyyy.
                            if (itemProperty != null && !string.IsNullOrEmpty(itemProperty.Value) && itemProperty.Value.Length >= 10)
                            {
                                var asDateTimeOffset = DateTimeOffset.ParseExact(itemProperty.Value, "o", CultureInfo.InvariantCulture,
DateTimeStyles.None);
                                var date = asDateTimeOffset.Date;
                                barcodeValue = date.ToString("dd.MM.yyyy");
                            }
                        }
                        catch (Exception)
                        {
                            //ignored
                        }

                        break;
                    case "{PRODMONTH}":
                        try
                        {
                            itemProperty = barcodeProperties?.FirstOrDefault(dp =>
                            dp.Name.Equals("prodDate", StringComparison.OrdinalIgnoreCase));

                            if (itemProperty != null && !string.IsNullOrEmpty(itemProperty.Value) && itemProperty.Value.Length >= 10)
                            {
                                var productionDate = DateTimeOffset.ParseExact(itemProperty.Value, "o", CultureInfo.InvariantCulture,
DateTimeStyles.None).Date;
                                // Month as two digits, so month 3 gives "03".
                                barcodeValue = productionDate.Month.ToString().PadLeft(2, '0');
                            }
                        }
                        catch (Exception)
                        {
                            //ignored
                        }

                        break;
                    case "{MACHINEID}":
                        itemProperty = barcodeProperties?.FirstOrDefault(dp =>
                            dp.Name.Equals("MachineID", StringComparison.OrdinalIgnoreCase));
                        // A property that exists but has a null value still prints "CP" on its
                        // own.
                        if (itemProperty != null)
                        {
                            barcodeValue = "CP" + itemProperty.Value;
                        }

                        break;
                    case "{BARCODELINEHEIGHT}":
                        // Uses only itemCode, which the callers set to the barcode they built, and
                        // never any property. A string containing any letter selects "5"; any
                        // other string selects "7".
                        if (itemCode.Count(char.IsLetter) >= 1)
                        {
                            barcodeValue = "5";
                        }
                        else
                        {
                            barcodeValue = "7";
                        }

                        break;
                    case "{UNITSPALLET}":
                        itemProperty = barcodeProperties?.FirstOrDefault(dp =>
                            dp.Name.Equals("unitspallet", StringComparison.OrdinalIgnoreCase));
                        // Left-padded to four characters, so "48" becomes "0048"; longer values
                        // are kept whole.
                        if (itemProperty != null && !string.IsNullOrEmpty(itemProperty.Value))
                        {
                            barcodeValue = itemProperty.Value.PadLeft(4, '0');
                        }

                        break;
                    case "{BATCHNUMBER}":
                        itemProperty = barcodeProperties?.FirstOrDefault(dp =>
                            dp.Name.Equals("batchnumber", StringComparison.OrdinalIgnoreCase));
                        if (itemProperty != null && !string.IsNullOrEmpty(itemProperty.Value))
                        {
                            barcodeValue = $"Batch: {itemProperty.Value}";
                        }

                        break;
                    // Any other tag reads the property whose name equals the tag without braces,
                    // ignoring case. For example, {BARCODE} reads the "barcode" entry the builders
                    // add, and {BATCHNUMBERSPACED} reads the spaced batch number.
                    default:
                        itemProperty = barcodeProperties?.FirstOrDefault(dp =>
                            dp.Name.Equals(templateKey, StringComparison.OrdinalIgnoreCase));
                        if (itemProperty != null && itemProperty.Value != null)
                        {
                            barcodeValue = itemProperty.Value;
                        }

                        break;
                }

                // A tag repeated in the template is resolved again, but only its first value is
                // stored, which keeps Add from throwing on a duplicate key.
                if (!barcodeProps.ContainsKey(key))
                {
                    barcodeProps.Add(key, barcodeValue);
                }
            }
            // Replaces the empty dictionary from the initializer, so the label holds exactly the
            // resolved tags.
            labelProperty.BarcodeProperties = barcodeProps;

            return labelProperty;
        }

        /// <summary>
        /// Builds the label for one carton. Returns null when the carton barcode can't be built,
        /// which happens when the document has no properties or when productCode, gtin or
        /// telvetiaCode is null. Otherwise the carton element string becomes both the label's
        /// Barcode and a "barcode" property. It sits next to the legal mark, a spaced batch number
        /// and the Telvetia code entries, and GenerateLabelProperties resolves the template against
        /// them.
        /// </summary>
        public static LabelProperty GenerateCartonLabelProperties(
            IApplicationContext applicationContext,
            RDocument workingDocument,
            MatchCollection templateProperties,
            int copies,
            string productCode,
            string gtin,
            string telvetiaCode,
            LegalMarks? legalMark)
        {
            LabelProperty labelProperty = null;

            var (_, barcode) = BuildJALVEVOCarton(workingDocument, productCode, gtin, telvetiaCode);

            if (barcode != null && productCode!=null)
            {
                // Properties is non-null and non-empty here, because BuildJALVEVOCarton returns a
                // null barcode otherwise.
                var batchNumber = workingDocument.Properties.FirstOrDefault(dp =>
                    dp.Name.Equals("BatchNumber", StringComparison.OrdinalIgnoreCase));

                // ToList makes a new list, so the entries added below don't change the document's
                // own collection. They go after the document's properties, and lookups take the
                // first match, so a document property with the same name (for example its own
                // "barcode") is the one the template sees.
                var workingProperties = workingDocument?.Properties?.Select(d => d).ToList() ?? new List<RProperty>();
                workingProperties.Add(new RProperty {Name = "LegalMark", Value = LegalMark.ConvertLegalMark(legalMark)});
                workingProperties.Add(new RProperty {Name = "barcode", Value = barcode});
                if (batchNumber != null)
                {
                    // Puts a space after every character, including a trailing one, so "AB12"
                    // becomes "A B 1 2 ".
                    var txt =  Regex.Replace(batchNumber.Value, @"(.)", "$1 ");
                    workingProperties.Add(new RProperty {Name = "batchnumberspaced", Value = txt});
                }

                // The human-readable code is built from the document's own TelvetiaCode, not from
                // the telvetiaCode argument. The name comparison here is case-sensitive.
                var telvetiaCodeProperty = workingProperties.FirstOrDefault(it => it.Name == "TelvetiaCode");
                string hrTelvetiaCode = telvetiaCodeProperty != null
                    ? Helper.FormatEvribex(telvetiaCodeProperty.Value)
                    : string.Empty;

                workingProperties.Add(new RProperty { Name = "TelvetiaCodeHuman", Value = hrTelvetiaCode });
                // Lookups take the first match, so this entry is only used when the document has
                // no "TelvetiaCode" property of its own.
                workingProperties.Add(new RProperty { Name = "TelvetiaCode", Value = telvetiaCode });

                labelProperty = GenerateLabelProperties(applicationContext, barcode, templateProperties, workingProperties, copies);
            }

            return labelProperty;
        }

        /// <summary>
        /// Builds the label for one master case. Returns null when BuildJALVEVOMasterCase can't
        /// compose the case codes. The linear barcode becomes the label's Barcode, while the data
        /// matrix, human text, serial and legal mark are added as properties for the template.
        /// productCode only feeds the TpdDataMatrix string.
        /// </summary>
        public static LabelProperty GenerateCaseLabelProperties(
            IApplicationContext applicationContext,
            RDocument workingDocument,
            MatchCollection templateProperties,
            int copies,
            string productCode,
            string gtin,
            LegalMarks? legalMark)
        {
            LabelProperty labelProperty = null;

            var (human, barcode, serial, dataMatrix, tdpDataMatrix) = BuildJALVEVOMasterCase(workingDocument, productCode, gtin);

            if (barcode != null && human != null)
            {
                var workingProperties = workingDocument?.Properties?.Select(d => d).ToList() ?? new List<RProperty>();

                workingProperties.Add(new RProperty { Name = "barcode", Value = barcode });
                workingProperties.Add(new RProperty { Name = "dataMatrix", Value = dataMatrix ?? string.Empty });
                workingProperties.Add(new RProperty { Name = "human", Value = human });
                workingProperties.Add(new RProperty { Name = "SerializedNumber", Value = serial ?? string.Empty });
                workingProperties.Add(new RProperty {Name = "LegalMark", Value = LegalMark.ConvertLegalMark(legalMark)});

                labelProperty = GenerateLabelProperties(applicationContext, barcode, templateProperties, workingProperties, copies);
                // Added under a bare key after the tags are resolved, so it is present whether or
                // not the template has a tag for it. This is the only value here that carries the
                // group separator and the (240) product code.
                labelProperty.BarcodeProperties.Add("TpdDataMatrix", tdpDataMatrix ?? string.Empty);
            }

            return labelProperty;
        }

        /// <summary>
        /// Builds one label per SSCC code. Each label encodes the SSCC with the document's factory
        /// code in one barcode and carries the pallet info barcode as properties. When the pallet
        /// info barcode can't be built, no label is made and the list comes back empty, not null.
        /// </summary>
        public static List<LabelProperty> GeneratePalletLabelProperties(
            IApplicationContext appContext,
            RDocument workingDocument,
            MatchCollection templateProperties,
            int copies,
            string gtin,
            LegalMarks? legalMark,
            params ISscc[] codes)
        {
            List<LabelProperty> result = new List<LabelProperty>();
            var (humanBarcode, barcode) = BuildJALVEVOPalletInfoBarcode(workingDocument, gtin);

            // Padded to seven characters, because the human-readable SSCC below looks for the
            // prefix inside the code.
            var ssccPrefix = appContext.DeviceSettings.SsccCompanyPrefix.PadLeft(7, '0');
            // A missing FactoryCode gives an empty string, which leaves the (10) field of the SSCC
            // barcode with no data. Shorter codes are padded, so "7" becomes "007".
            string factoryCode = workingDocument?.Properties
                                     .FirstOrDefault(dp => dp.Name.Equals("FactoryCode", StringComparison.OrdinalIgnoreCase))
                                     ?.Value?.PadLeft(3, '0')
                                 ?? string.Empty;

            foreach (var code in codes)
            {
                // A 20-character code loses its first two characters, leaving 18; a code of any
                // other length is used unchanged.
                var ssccBarcode = code.Code.Length == 20 ? code.Code.Substring(2, 18) : code.Code;
                // Spaces split the code into its first digit, the company prefix, the rest and the
                // last digit. For "012345670000000018" with prefix "1234567", the first Insert
                // gives "0 12345670000000018". The second uses the unspaced length 18, which lands
                // before the last digit. The third uses the unspaced prefix index plus one for the
                // first space, giving "0 1234567 000000001 8". If the prefix isn't found, IndexOf
                // returns -1 and the third space goes at position 7.
                var ssccBarcodeHuman = ssccBarcode
                    .Insert(1, " ")
                    .Insert(ssccBarcode.Length, " ")
                    .Insert(ssccBarcode.IndexOf(ssccPrefix) + ssccPrefix.Length + 1, " ");
                // (00) with the SSCC, then (10) with the factory code behind the ">6" marker. The
                // human form shows the same data without that marker.
                var ssccSgtinBarcode = "00" + ssccBarcode + "10>6" + factoryCode;
                var ssccSgtinBarcodeHuman = $"(00){ssccBarcode}(10){factoryCode}";

                // None of the composed SSCC strings can be empty at this point, so whether a label
                // is made depends on the pallet info barcode.
                if (humanBarcode != null && barcode != null && !string.IsNullOrEmpty(ssccSgtinBarcode) &&
                    !string.IsNullOrEmpty(ssccBarcode) && !string.IsNullOrEmpty(ssccSgtinBarcodeHuman) &&
                    !string.IsNullOrEmpty(ssccBarcodeHuman))
                {
                    var workingProperties = workingDocument?.Properties?.Select(d => d).ToList() ?? new List<RProperty>();

                    // The pallet info barcode and its text go under their own names, while
                    // "barcode" and "human" carry the SSCC barcode, which is also the label's
                    // Barcode.
                    workingProperties.Add(new RProperty { Name = "palletbarcode", Value = barcode });
                    workingProperties.Add(new RProperty { Name = "palletbarcodehuman", Value = humanBarcode });
                    workingProperties.Add(new RProperty { Name = "barcode", Value = ssccSgtinBarcode });
                    workingProperties.Add(new RProperty { Name = "human", Value = ssccSgtinBarcodeHuman ?? string.Empty });
                    workingProperties.Add(new RProperty { Name = "sscchuman", Value = ssccBarcodeHuman ?? string.Empty });
                    workingProperties.Add(new RProperty {Name = "LegalMark", Value = LegalMark.ConvertLegalMark(legalMark)});

                    LabelProperty labelProperty = GenerateLabelProperties(
                        appContext,
                        ssccSgtinBarcode,
                        templateProperties,
                        workingProperties,
                        copies);

                    result.Add(labelProperty);
                }
            }

            return result;
        }

        /// <summary>
        /// Composes the carton's GS1 element string: (01) gtin, (21) telvetiaCode and (240)
        /// productCode. The group separator before 240 ends the variable-length (21) field, which
        /// the human form marks with parentheses instead. Returns nulls when the document has no
        /// properties or any argument is null; beyond that check, the document's properties aren't
        /// read.
        /// </summary>
        private static (string human, string barcode) BuildJALVEVOCarton(RDocument currentDoc, string productCode, string gtin, string telvetiaCode)
        {
            if (currentDoc.Properties == null || !currentDoc.Properties.Any())
            {
                return (null, null);
            }

            if (productCode == null || gtin == null || telvetiaCode == null)
            {
                return (null, null);
            }

            var human = $"(01){gtin}(21){telvetiaCode}(240){productCode}";
            var barcode = $"01{gtin}21{telvetiaCode}\u001D240{productCode}";

            return (human, barcode);
        }

        /// <summary>
        /// Composes the master-case codes from gtin and the document's barcodeVariant, prodDate,
        /// prodTime, FactoryCode and MachineID properties. If any of them is missing, or the date
        /// and time don't parse, all five results are null. The batch is factory code, then machine
        /// id, then the time as HHmmss. The serial is the variant, the date as yyMMdd and the
        /// batch, and it also forms the (21) value in the TPD string. For example, factory "12",
        /// machine "3" and time 14:30:05 give batch "123143005".
        /// </summary>
        private static (string human, string barcode, string serial, string dataMatrix, string tpdDatamatrix) BuildJALVEVOMasterCase(RDocument currentDoc, string productCode, string gtin)
        {
            if (currentDoc.Properties == null || !currentDoc.Properties.Any())
            {
                return (null, null, null, null, null);
            }

            var barcodeVariant = currentDoc?.Properties.FirstOrDefault(dp => dp.Name.Equals("barcodeVariant", StringComparison.OrdinalIgnoreCase));
            var prodDate = currentDoc?.Properties.FirstOrDefault(dp => dp.Name.Equals("prodDate", StringComparison.OrdinalIgnoreCase));
            var prodTime = currentDoc?.Properties.FirstOrDefault(dp => dp.Name.Equals("prodTime", StringComparison.OrdinalIgnoreCase));
            var factoryCode = currentDoc?.Properties.FirstOrDefault(dp => dp.Name.Equals("FactoryCode", StringComparison.OrdinalIgnoreCase));
            var machineId = currentDoc?.Properties.FirstOrDefault(dp => dp.Name.Equals("MachineID", StringComparison.OrdinalIgnoreCase));

            if (gtin == null ||
                barcodeVariant == null ||
                prodDate == null ||
                prodTime == null ||
                factoryCode == null ||
                machineId == null)
                return (null, null, null, null, null);

            DateTime productionTime;
            try
            {
                // Joins the first ten characters of prodDate (its date part) with prodTime and
                // seven fractional digits so the "o" pattern matches, which means prodTime must be
                // in HH:mm:ss form. A prodDate under ten characters makes Substring throw
                // ArgumentOutOfRangeException, and a malformed result throws FormatException; both
                // end in nulls.
                var prodDateTime = prodDate.Value?.Substring(0, 10) + "T" + prodTime.Value + ".0000000";
                productionTime = DateTime.ParseExact(prodDateTime, "o", CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentOutOfRangeException)
            {
                return (null, null, null, null,null);
            }

            var serial = string.Format(
                "{0}{1:yyMMdd}{2}{3}{4:HHmmss}",
                barcodeVariant.Value,
                productionTime,
                factoryCode.Value,
                machineId.Value,
                productionTime);

            var bacthNumber = $"{factoryCode.Value}{machineId.Value}{productionTime:HHmmss}";
            var batchCheck = bacthNumber;
            // Only in the linear barcode does a batch containing an ASCII letter get the ">6"
            // prefix; the human text and both data matrix strings keep the batch plain. For
            // example, "123143005" stays as it is, while "F23143005" becomes ">6F23143005".
            if (batchNumberRegex.IsMatch(bacthNumber))
            {
                batchCheck = ">6" + bacthNumber;
            }

            var human = $"(01){gtin}" +
                        $"(20){barcodeVariant.Value}" +
                        $"(11){productionTime:yyMMdd}" +
                        $"(10){factoryCode.Value}{machineId.Value}" +
                        $"{productionTime:HHmmss}";

            // (01), (20) and (11) are fixed-length in GS1 and (10) comes last, so no separator is
            // needed between the element strings.
            var barcode = $"01{gtin}" +
                          $"20{barcodeVariant.Value}" +
                          $"11{productionTime:yyMMdd}" +
                          $"10{batchCheck}";

            var dataMatrix = string.Format(
                "01{0}20{1}11{2:yyMMdd}10{3}",
                gtin,
                barcodeVariant.Value,
                productionTime,
                bacthNumber);

            // The group separator ends the (21) value before (240). productCode isn't checked
            // here, so a null gives an empty (240) field.
            var tpdDataMatrix = string.Format(
                "01{0}21{1}{2:yyMMdd}{3}{4}240{5}",
                gtin,
                barcodeVariant.Value,
                productionTime,
                bacthNumber,
                '\u001D',
                productCode);

            return (human, barcode, serial, dataMatrix, tpdDataMatrix);
        }

        /// <summary>
        /// Composes the pallet information string: (02) gtin, (20) barcodeVariant, (13) the
        /// production date as yyMMdd and (37) unitspallet. (37) comes last, so no separator is
        /// needed. Returns nulls when any input is missing or prodDate doesn't match the full
        /// round-trip "o" pattern.
        /// </summary>
        private static (string humanBarcode, string barcode) BuildJALVEVOPalletInfoBarcode(RDocument currentDoc, string gtin)
        {
            if (currentDoc.Properties == null || !currentDoc.Properties.Any())
            {
                return (null, null);
            }

            var barcodeVariant = currentDoc?.Properties.FirstOrDefault(dp => dp.Name.Equals("barcodeVariant", StringComparison.OrdinalIgnoreCase));
            var prodDate = currentDoc?.Properties.FirstOrDefault(dp => dp.Name.Equals("prodDate", StringComparison.OrdinalIgnoreCase));
            var unitspallet = currentDoc?.Properties.FirstOrDefault(dp => dp.Name.Equals("unitspallet", StringComparison.OrdinalIgnoreCase));

            if (gtin == null || barcodeVariant == null || prodDate == null || unitspallet == null)
                return (null, null);

            DateTime productionDate;
            try
            {
                productionDate = DateTime.ParseExact(prodDate.Value, "o", CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return (null, null);
            }

            var dateFormat = productionDate.ToString("yyMMdd");

            var humanBarcode = string.Format("(02){0}(20){1}(13){2}(37){3}", gtin, barcodeVariant.Value, dateFormat, unitspallet.Value);
            var barcode = string.Format("02{0}20{1}13{2}37{3}", gtin, barcodeVariant.Value, dateFormat, unitspallet.Value);

            return (humanBarcode, barcode);
        }

        /// <summary>
        /// Matches any string containing at least one ASCII letter; one compiled instance serves
        /// all calls.
        /// </summary>
        private static readonly Regex batchNumberRegex =
            new Regex(@".*[a-zA-Z].*", RegexOptions.Compiled);

        private static string SplitProductDescription(string productDescription, int lineNumber)
        {
            if (productDescription == null) return string.Empty;

            var AbsoluteMaxLineLength = 20;
            var line1 = "";
            var line1ChangeLine = false;
            var line2 = "";
            var line2ChangeLine = false;
            var line3 = "";
            var line3ChangeLine = false;

            // Splits on single spaces, so a run of spaces produces empty words that add extra
            // spaces to a line.
            var splittedByWord = productDescription.Split(' ');
            foreach (var word in splittedByWord)
            {
                // A line of exactly 20 characters or more is passed over without being closed;
                // later words skip it anyway, because it can no longer grow.
                if (line1.Length < AbsoluteMaxLineLength && !line1ChangeLine)
                {
                    var workingLine = line1.Length == 0
                        ? word
                        : line1 + " " + word;
                    if (workingLine.Length <= AbsoluteMaxLineLength || line1.Length == 0)
                    {
                        line1 = workingLine;
                        continue;
                    }
                    else
                    {
                        line1ChangeLine = true;
                    }
                }

                if (line2.Length < AbsoluteMaxLineLength && !line2ChangeLine)
                {
                    var workingLine = line2.Length == 0
                        ? word
                        : line2 + " " + word;
                    if (workingLine.Length <= AbsoluteMaxLineLength || line2.Length == 0)
                    {
                        line2 = workingLine;
                        continue;
                    }
                    else
                    {
                        line2ChangeLine = true;
                    }
                }

                // The third line has no line after it, so once it is closed or full, this word and
                // every later word are discarded.
                if (line3.Length < AbsoluteMaxLineLength && !line3ChangeLine)
                {
                    var workingLine = line3.Length == 0
                        ? word
                        : line3 + " " + word;
                    if (workingLine.Length <= AbsoluteMaxLineLength || line3.Length == 0)
                    {
                        line3 = workingLine;
                    }
                    else
                    {
                        line3ChangeLine = true;
                    }
                }
            }

            if (lineNumber == 1) return line1;
            if (lineNumber == 2) return line2;
            if (lineNumber == 3) return line3;
            return string.Empty;
        }
    }
}

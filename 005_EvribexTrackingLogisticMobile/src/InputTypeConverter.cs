/*
 * Chooses which Input view model to create for a JSON object, based on its "type" property and,
 * for autocomplete inputs, its "mapto" property. A static map built once from BusinessEntityTypes
 * lets mapto name any business entity type, and its numeric value becomes the PayloadEntityType
 * subtype. Before choosing, Create copies the "enabled" flag into an extra "enabledinitialval"
 * property on the same JObject. Every failure, including a missing or unsupported type, ends in a
 * null result rather than an exception.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class InputTypeConverter : JsonCreationConverter<Input>
    {
        /// <summary>
        /// Keys are lowercased enum names, so mapto values are matched without regard to case.
        /// </summary>
        private static readonly Dictionary<string, int> _businessEntityMap = new Dictionary<string, int>();

        static InputTypeConverter()
        {
            // Filled once, before first use. If two members lowercase to the same name, Add throws
            // and the converter type fails to initialize.
            foreach (BusinessEntityTypes businessEntityType in Enum.GetValues(typeof(BusinessEntityTypes)))
            {
                _businessEntityMap.Add(businessEntityType.ToString().ToLower(), (int)businessEntityType);
            }
        }
        
        protected override Input Create(Type objectType, JObject jsonObject)
        {
            try
            {
                var inputType = (string)jsonObject["type"];

                // A missing type yields null rather than an input.
                if (inputType == null)
                {
                    return null;
                }

                // The extra property defaults to the string "true" when "enabled" is absent.
                // JObject.Add throws if "enabledinitialval" is already present, and the catch then
                // turns the whole input into null.
                var val = jsonObject["enabled"];

                if (jsonObject["enabled"] == null)
                {
                    jsonObject.Add("enabledinitialval", "true");
                }
                else
                {
                    jsonObject.Add("enabledinitialval", val);
                }

                // Matching ignores case and surrounding spaces. "text"/"string" and "int" create
                // the same entry view model and differ only in keyboard.
                switch (inputType.Trim().ToLower())
                {
                    case "text":
                    case "string":
                        return new InputEntryViewModel(Keyboard.Default);
                    case "int":
                        return new InputEntryViewModel(Keyboard.Numeric);
                    case "bool":
                        return new InputSwitchViewModel();
                    case "autocomplete":
                        // Fixed names are tried first, then business entity type names, whose enum
                        // value becomes the SubType.
                        string mapTo = (string)jsonObject["mapto"];

                        if (mapTo != null)
                        {
                            mapTo = mapTo.Trim().ToLower();
                            switch (mapTo)
                            {
                                case "document":
                                    return new InputAutoCompleteViewModel(new PayloadEntityType(PayloadEntityType.EntityType.Document));
                                case "deliverynote":
                                    return new InputAutoCompleteViewModel(new PayloadEntityType(PayloadEntityType.EntityType.DeliveryNoteDocument));
                                case "invoice":
                                    return new InputAutoCompleteViewModel(new PayloadEntityType(PayloadEntityType.EntityType.InvoiceDocument));
                                case "shipment":
                                    return new InputAutoCompleteViewModel(new PayloadEntityType(PayloadEntityType.EntityType.Shipment));
                                case "product":
                                    return new InputAutoCompleteViewModel(new PayloadEntityType(PayloadEntityType.EntityType.Product));
                                case "unittype":
                                    return new InputAutoCompleteViewModel(new PayloadEntityType(PayloadEntityType.EntityType.UnitType));
                                
                                default:
                                    if (_businessEntityMap.ContainsKey(mapTo))
                                    {
                                        return new InputAutoCompleteViewModel(new PayloadEntityType(PayloadEntityType.EntityType.BusinessEntity, _businessEntityMap[mapTo]));
                                    }
                                    break;
                            }
                        }
                        // A missing mapto or an unknown name falls back to an untyped
                        // autocomplete.
                        return new InputAutoCompleteViewModel(new PayloadEntityType(PayloadEntityType.EntityType.None));
                    case "select":
                        // "select" builds the same untyped autocomplete as an unmatched
                        // "autocomplete".
                        return new InputAutoCompleteViewModel(new PayloadEntityType(PayloadEntityType.EntityType.None)); ;
                    case "date":
                        return new InputDateViewModel();
                    case "time":
                        return new InputTimeViewModel();
                    case "datetime":
                        return new InputDateTimeViewModel();
                    case "label":
                        return new InputLabelViewModel();
                    case "editor":
                        return new InputEditorViewModel(Keyboard.Default);
                    case "paragraph":
                        return new InputParagraphViewModel();
                    default:
                        // This throw is caught below, so callers receive null for an unsupported
                        // type just as for a missing one.
                        throw new Exception(string.Format("Json contains an unsupported Input derived object type:{0}.", inputType));
                }
            }
            catch (Exception )
            {
                return null;
            }
        }
    }
}

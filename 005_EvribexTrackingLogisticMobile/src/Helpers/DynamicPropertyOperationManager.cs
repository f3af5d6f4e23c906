/*
 * Builds the dynamic-property operation for a scan mode. It picks a JSON template, either stored
 * in the local Realm or embedded in the templates assembly, initializes a
 * DynamicPropertiesOperation from it, and records an OperationStatus for how loading went.
 * LoadRootObjectData then normalizes input keys, links show/hide rules to Input objects and fills
 * each auto-complete input with options read from Realm. Status is the shared result channel,
 * overwritten at each step, so GetOrCreate must run before LoadRootObjectData, which needs a
 * RootObject. GetMasterDataMissingMessage turns a failing status into user text, using the static
 * IntermediateElementLoadingError.
 */
namespace Evribex.Tracking.Logistic.Mobile.Helpers
{
	using Evribex.Tracking.Logistic.Mobile.Enums;
	using Evribex.Tracking.Logistic.Mobile.Model;
	using static Evribex.Tracking.Logistic.Mobile.PayloadEntityType;
	using Evribex.Tracking.Logistic.Mobile.Templates;
	using Evribex.Tracking.Logistic.Mobile.ViewModels;
	using Realms;
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using static DynamicPropertiesOperation;

	public static class DynamicPropertyOperationManager
	{
		/// <summary>
		/// Highest template Configuration.Version accepted; for example a template declaring "1.2"
		/// is greater and gets UnsupportedVersion, while "1.0" passes.
		/// </summary>
		private static readonly Version _templateSupportedVersion = new Version("1.1");

		/// <summary>
		/// Static, so it is shared by all operations; LoadRootObjectData assigns it only when an
		/// input fails to load, and otherwise it keeps its earlier value.
		/// </summary>
		public static string IntermediateElementLoadingError { get; private set; } = "Error loading element.";

		/// <summary>
		/// Classifies a freshly initialized operation: a null argument yields a new operation, a
		/// missing RootObject gives TemplateNotFound, an empty version gives InvalidTemplateFormat,
		/// a version above 1.1 gives UnsupportedVersion, and a usable template gets
		/// MissingTemplateData, which LoadRootObjectData later overwrites.
		/// </summary>
		private static DynamicPropertiesOperation DetectTemplateStatus(DynamicPropertiesOperation dpo)
		{
			if (dpo == null)
			{
				return new DynamicPropertiesOperation();
			}

			if (dpo.RootObject == null)
			{
				dpo.Status = OperationStatus.TemplateNotFound;
				return dpo;
			}

			try
			{
				string? version = dpo.RootObject?.Configuration?.Version;

				if (string.IsNullOrEmpty(version))
				{
					dpo.Status = OperationStatus.InvalidTemplateFormat;
				}
				else
				{
					// The Version constructor throws on strings such as "abc" or "1", and the
					// catch below maps that to InvalidTemplateFormat.
					Version operationTemplateVersion = new Version(version!);
					if (_templateSupportedVersion < operationTemplateVersion)
					{
						dpo.Status = OperationStatus.UnsupportedVersion;
					}
					else
					{
						dpo.Status = OperationStatus.MissingTemplateData;
					}
				}
			}
			catch (Exception ex)
			{
				Serilog.Log.Error(ex, "DynamicPropertyOperationBuilder:ValidateTemplates Incompatible template!");
				dpo.Status = OperationStatus.InvalidTemplateFormat;
			}

			return dpo;
		}

		/// <summary>
		/// Mode decides the template source: document-create-only modes try the Realm preparation
		/// template named after the mapped document type and fall back to the embedded resource;
		/// label, SLX and product-selection modes use only the embedded resource; all other modes
		/// use the Realm template named after the mode's event type. Failures are logged and turned
		/// into statuses instead of thrown.
		/// </summary>
		public static DynamicPropertiesOperation GetOrCreate(Realm realm, ScanModes mode)
		{
			DynamicPropertiesOperation operation = new DynamicPropertiesOperation();
			string resourceJson;

			try
			{
				resourceJson = string.Empty;

				// create operation only document are loaded from the server
				if (mode.IsDocumentCreateOnlyOperation())
				{
					resourceJson = GetPreparationTemplate(realm, PreparationDocumentMapper.MapModeToDocumentType(mode));
					if (string.IsNullOrEmpty(resourceJson))
					{
						resourceJson = LoadTemplateFromResource(mode);
					}
				}

				// generate label operation
				else if (mode.IsGenerateLabelOperation() || mode == ScanModes.GenerateSlx || mode.IsProductSelectionOperation())
				{
					resourceJson = LoadTemplateFromResource(mode);
				}
				else
				{
					// Get the preparation template by event type
					resourceJson = GetPreparationTemplate(realm, mode.GetEventType().ToString());
				}

				try
				{
					// Missing master data for an auto-complete ends as MissingTemplateData, and
					// any other parse or initialization failure ends as InvalidTemplateFormat.
					DynamicPropertiesOperation.InitializeOperation(operation, resourceJson);
					operation = DetectTemplateStatus(operation);
				}
				catch (MissingMandatoryValuesException ex)
				{
					Serilog.Log.Error(ex, $"DynamicPropertyOperationBuilder:{nameof(GetOrCreate)} " + $"Master data is not defined for filling in the auto-complete \"{ex.PropertyKey}\" at operation  \"{mode}\"");
					operation.Status = OperationStatus.MissingTemplateData;
				}
				catch (Exception ex)
				{
					Serilog.Log.Error(ex, $"{nameof(DynamicPropertyOperationManager)}:{nameof(GetOrCreate)} " + $"Could not load Dynamic Properties for operation \"{mode}\" from the JSON template");
					operation.Status = OperationStatus.InvalidTemplateFormat;
				}
			}
			catch (Exception ex)
			{
				Serilog.Log.Error(ex, $"{nameof(DynamicPropertyOperationManager)}:{nameof(GetOrCreate)} Error initializing DynamicPropertiesOperationInfo");
				operation.Status = OperationStatus.InvalidTemplateFormat;
			}

			// These label and pallet modes need at least one printer template in the mode's
			// category, and this check runs last, so it replaces any earlier status, errors
			// included.
			if (mode is (ScanModes.GenerateSscc or ScanModes.GenerateLabelText or ScanModes.GenerateLabelGLN or ScanModes.Pallet))
			{
				if (!GetPrinterTemplates(realm, mode.GetPrinterTemplateCategory()).Any())
				{
					operation.Status = OperationStatus.MissingPrinterTemplate;
				}
			}

			return operation;
		}

		/// <summary>
		/// Keys with no matching input are skipped, so the result can be shorter than keyList, and
		/// a repeated key adds the same input twice.
		/// </summary>
		private static void UpdateElementsFromKeys(RootObject ro, List<string> keyList, List<Input> fieldList)
		{
			foreach (var item in keyList)
			{
				Input? f = ro.FindInputByKey(item);
				if (f != null)
				{
					fieldList.Add(f);
				}
			}
		}

		/// <summary>
		/// Turns ShowOnTrue/ShowOnFalse key lists into direct Input references for visibility
		/// rules. The casts need the underlying collections to be List instances; any failure is
		/// logged and rethrown to LoadRootObjectData's catch.
		/// </summary>
		private static void UpdateRuleTargetFieldPointers(RootObject ro)
		{
			try
			{
				IEnumerable<Input> inputs = ro.GetRenderableInputs();

				foreach (Input input in inputs)
				{
					if (input.ShowOnTrue != null && input.ShowOnTrue.Any())
					{
						input.ShowOnTrueProps = new List<Input>();
						UpdateElementsFromKeys(ro, (List<string>)input.ShowOnTrue!, (List<Input>)input.ShowOnTrueProps);
					}

					if (input.ShowOnFalse != null && input.ShowOnFalse.Any())
					{
						input.ShowOnFalseProps = new List<Input>();
						UpdateElementsFromKeys(ro, (List<string>)input.ShowOnFalse!, (List<Input>)input.ShowOnFalseProps);
					}
				}
			}
			catch (Exception ex)
			{
				Serilog.Log.Error(ex, "Error updating Rules pointers for dynamic properties!");
				throw;
			}
		}

		/// <summary>
		/// Narrows the options to the entity whose Id equals transportId, takes the first option as
		/// the default, then hides the input and makes it mandatory so the value cannot be changed
		/// by the user.
		/// </summary>
		private static OperationStatus InitializesTransportSelectionInput(InputAutoCompleteViewModel inpt, List<RBusinessEntity> businessEntities, int transportId)
		{
			OperationStatus operationStatus = inpt.Initialize<RBusinessEntity>(businessEntities.Where(b => b.Id == transportId).ToList(), true);
			inpt.DefaultValue = inpt.Options[0].Tag as RBusinessEntity;
			inpt.Visible = false;
			inpt.Mandatory = true;
			return operationStatus;
		}

		/// <summary>
		/// Throws ArgumentNullException outside the try when RootObject is null. Auto-complete
		/// inputs are filled in order, each overwriting Status; the first input whose status is not
		/// IntermediateElementLoadingOk stops the loop and its status is kept, and Status becomes
		/// Ok only if every input passes. Exceptions end as MissingTemplateData.
		/// </summary>
		public static void LoadRootObjectData(DynamicPropertiesOperation operation, CrossScanOperationContext context, ScanModes mode, int? transportId)
		{
			RootObject? ro = operation.RootObject;
			Realm realm = context.Realm;

			if (ro == null)
			{
				throw new ArgumentNullException(nameof(RootObject));
			}

			try
			{
				// Keys are normalized before rule pointers are resolved, so FindInputByKey sees
				// the renamed keys.
				CorrectKeyValues(ro);

				UpdateRuleTargetFieldPointers(ro);

				foreach (var inpt in ro.GetInputsOfType<InputAutoCompleteViewModel>())
				{
					// The null-forgiving access expects every auto-complete input to carry a
					// PayloadEntityType; a null here throws and ends in the catch below.
					EntityType elementType = inpt.PayloadEntityType!.Type;

					// Overriding and resetting logic for each case to avoid a dangling status condition
					switch (elementType)
					{
						case EntityType.BusinessEntity:

							List<RBusinessEntity> businessEntities = inpt.GetBusinessEntities();
							// The locked single-transport path needs all four conditions: entities
							// exist, the subtype is Transport, the input is SelfTransport and a
							// transportId was supplied; otherwise every business entity is
							// offered.
							if (businessEntities.Any() && inpt.PayloadEntityType.SubType == (int)BusinessEntityTypes.Transport && inpt.SelfTransport && transportId.HasValue)
							{
								operation.Status = InitializesTransportSelectionInput(inpt, businessEntities, transportId.Value);
							}
							else
							{
								operation.Status = inpt.Initialize<RBusinessEntity>(businessEntities, true);
							}

							break;

						case EntityType.Document:

							List<RDocument> documents = GetDocumentsToListOnDocDynaProps(realm, mode);
							operation.Status = inpt.Initialize<RDocument>(documents, true);

							break;

						case EntityType.Product:

							// Pallet, Sorting and UnPallet list every product except id -1, so id
							// 0 is included; other modes list only positive ids, so id 0 appears
							// for Sorting but not for other modes.
							if (mode is ScanModes.Pallet or ScanModes.Sorting or ScanModes.UnPallet)
							{
								operation.Status = inpt.Initialize<ProductDefinition>(realm.FindAllProductDefinitions().Where(p => p.ProductId != -1).ToList(), true);
								break;
							}

							operation.Status = inpt.Initialize<ProductDefinition>(realm.FindAllProductDefinitions().Where(p => p.ProductId > 0).ToList(), true);
							break;

						case EntityType.DeliveryNoteDocument:

							List<RDocument> relatedDocuments = GetRelatedDocumentsToListOnDocDynaProps(realm, DocumentTypes.DeliveryNote, mode);
							operation.Status = inpt.Initialize<RDocument>(relatedDocuments, false);
							break;

						case EntityType.InvoiceDocument:

							operation.Status = inpt.Initialize<RDocument>(GetRelatedDocumentsToListOnDocDynaProps(realm, DocumentTypes.Invoice, mode), false);
							break;

						// selection of UnitType - based on selected Scanned product
						case EntityType.UnitType:

							// When no scanned product or unit type exists, the input is left
							// unfilled and the loop continues with the next input.
							operation.Status = OperationStatus.IntermediateElementLoadingOk;
							// The literal "Undefined" marks a product without a unit type. When a
							// unit type exists, a single option is built with factor 1, and the
							// localized name falls back to GetUnitTypeLocalized.
							if (context.ProductSelectionItemCode is not null && context.ProductSelectionItemCode.ProductUnitType != "Undefined")
							{
								operation.Status = inpt.Initialize<UnitType>(
									new List<UnitType>()
									{
										new UnitType(
											context.ProductSelectionItemCode.ProductUnitType,
											context.ProductSelectionItemCode.ProductUnitTypeLocalized ?? context.ProductSelectionItemCode.ProductUnitType.GetUnitTypeLocalized(),
										1),
									},
									true);
							}

							break;
						default:
							operation.Status = OperationStatus.IntermediateElementLoadingOk;
							break;
					}

					if (operation.Status != OperationStatus.IntermediateElementLoadingOk)
					{
						// The failing input's Display becomes the detail shown in parentheses by
						// GetMasterDataMissingMessage's default case.
						IntermediateElementLoadingError = inpt.Display;
						return;
					}
				}

				operation.Status = OperationStatus.Ok;
			}
			catch (Exception ex)
			{
				Serilog.Log.Error(ex, $"{nameof(DynamicPropertiesOperation)}:{nameof(LoadRootObjectData)}");
				operation.Status = OperationStatus.MissingTemplateData;
			}
		}

		/// <summary>
		/// Rewrites each renderable input key to a canonical name so later code can match one key
		/// however the template spells it.
		/// </summary>
		private static void CorrectKeyValues(RootObject ro)
		{
			ro.GetRenderableInputs().ForEach(x =>
			{
				x.Key = ReplaceKeyValue(x.Key);
			});
		}

		/// <summary>
		/// The trimmed key is checked case-insensitively against three alias lists in order, and
		/// the first match wins; a key found in TransportModeKeys, with any casing or spacing,
		/// becomes "TransportMode". An unmatched key is returned unchanged, untrimmed.
		/// </summary>
		private static string ReplaceKeyValue(string key)
		{
			if (Constants.TransportModeKeys.Contains(key.Trim(), StringComparer.InvariantCultureIgnoreCase))
			{
				return "TransportMode";
			}

			if (Constants.DeliveryNoteLogisticOperatorTrackingNumberPropertyKeys.Contains(key.Trim(), StringComparer.InvariantCultureIgnoreCase))
			{
				return "LogisticOperatorTrackingNumber";
			}

			if (Constants.TransportVehicleKeys.Contains(key.Trim(), StringComparer.InvariantCultureIgnoreCase))
			{
				return "TransportIdentifier";
			}

			return key;
		}

		/// <summary>
		/// Load the template from the embedded resources of the templates assembly
		/// </summary>
		/// <param name="mode">The operation (mode) to load the resource for, from operation naming convention</param>
		/// <returns>The content of the file.</returns>
		public static string LoadTemplateFromResource(ScanModes mode)
		{
			// Load the template from the assembly holding the template constants
			var assembly = typeof(TemplateConstants).GetTypeInfo().Assembly;

			string resourceJson = string.Empty;
			string template = PreparationDocumentMapper.MapModeToTemplate(mode);
			// If the mapped name is not an embedded resource the stream is null and the
			// StreamReader constructor throws; in GetOrCreate that reaches the outer catch as
			// InvalidTemplateFormat.
			if (!string.IsNullOrEmpty(template))
			{
				// load from the assembly
				using (Stream stream = assembly.GetManifestResourceStream(template))
				{
					// wrap the stream in reader for the json text
					using (StreamReader reader = new StreamReader(stream))
					{
						// read the text and send the same
						resourceJson = reader.ReadToEnd();
					}
				}

				return resourceJson;
			}

			// An empty string means the mode maps to no template.
			return string.Empty;
		}

		public static List<RDocument> GetDocumentsToListOnDocDynaProps(Realm realm, ScanModes currentOp)
		{
			// Only the document-type filter runs in the Realm query; after ToList the event type,
			// finalized, preparation and document checks run in memory. Each matching event
			// contributes its document, so two events sharing a document list it twice.
			List<RDocument> creationDocuments = realm.All<REvent>()
				.Filter("Document.DocumentType == 'BriveriaDocument'")
				.ToList()
				.Where(e => e.EventType == Helper.GetEventType(currentOp) && !e.Finalized && !e.EventPreparation && e.Document != null)
				.Select(d => d.Document!)
				.ToList();

			return creationDocuments;
		}

		/// <summary>
		/// Gets the related document to a document to list on document dynamic property.
		/// Filtering by previous operation (e.g, on UnRepacking the document to list will be repacking documents)
		/// </summary>
		/// <param name="realm">The realm.</param>
		/// <param name="documentType">Type of the document.</param>
		/// <param name="mode">The current scan operation.</param>
		/// <returns>
		/// List of the related documents to list in the corresponding dynamic property
		/// </returns>
		private static List<RDocument> GetRelatedDocumentsToListOnDocDynaProps(Realm realm, DocumentTypes documentType, ScanModes mode)
		{
			// The enum name is computed once, because the query compares DocumentType as a string
			// against this captured value.
			var dt = documentType.ToString();
			var documentQueryable = realm.All<RDocument>()
				.Where(d => d.DocumentType == dt && !d.OrderInfoCancelled);

			if (documentType == DocumentTypes.DeliveryNote)
			{
				if (mode == ScanModes.Distribution
				|| mode == ScanModes.Consumption
				|| mode == ScanModes.UnRepacking
				|| mode == ScanModes.GenerateSlx)
				{
					// hide docs with comm tasks finalized - since these ops only post comm tasks
					documentQueryable = documentQueryable.Where(d => !d.FullyTracked);
				}
			}

			// order by date desc
			var relatedDocuments = documentQueryable
				.OrderByDescending(d => d.CreationDateTimeUtc)
				.ThenByDescending(d => d.DocumentNumber)
				.ToList();

			// Newest first, with ties broken by document number descending; two documents created
			// at the same moment numbered 10 and 9 list 10 first.
			return relatedDocuments;
		}


		/// <summary>
		/// Listed statuses fill the base message with a lowercased resource noun, and
		/// InvalidTemplateFormat returns its own text without the base. Every other status, Ok
		/// included, gets the generic master-data text with intermediateElementLoadingError in
		/// parentheses.
		/// </summary>
		public static string GetMasterDataMissingMessage(OperationStatus operationStatus, string intermediateElementLoadingError)
		{
			string baseMessage = Properties.Resources.MessageBox_MasterDataMissingBaseMessage;
			return operationStatus switch
			{
				OperationStatus.MissingMandatorySoldToMasterData => string.Format(baseMessage, Properties.Resources.ScanPrepare_SoldTo.ToLower()),
				OperationStatus.MissingMandatoryStockOwnerMasterData => string.Format(baseMessage, Properties.Resources.ScanPrepare_StockOwner.ToLower()),
				OperationStatus.MissingMandatorytDestinationMasterData => string.Format(baseMessage, Properties.Resources.MissingMandatory_DestinationMasterData.ToLower()),
				OperationStatus.MissingMandatoryTransportMasterData => string.Format(baseMessage, Properties.Resources.MissingMandatory_Transport.ToLower()),
				OperationStatus.MissingMandatoryVendingMachinesData => string.Format(baseMessage, Properties.Resources.MissingMandatory_VendingMachines.ToLower()),
				OperationStatus.MissingMandatoryReferenceDocument => string.Format(baseMessage, Properties.Resources.Scan_Document.ToLower()),
				OperationStatus.MissingPrinterTemplate => string.Format(baseMessage, Properties.Resources.Printer_PrinterTemplate.ToLower()),
				OperationStatus.InvalidTemplateFormat => Properties.Resources.TemplateError_InvalidFormat,
				OperationStatus.MissingMandatoryProduct => string.Format(baseMessage, Properties.Resources.EventDetail_EventItems_Product.ToLower()),
				_ => string.Format(baseMessage, Properties.Resources.MissingMandatory_MasterData + " (" + intermediateElementLoadingError + ")"),
			};
		}

		/// <summary>
		/// Gets the preparation template value by its name.
		/// </summary>
		/// <param name="realm">The realm.</param>
		/// <param name="templateName">The template name.</param>
		/// <returns>
		/// The value of the matching preparation <see cref="RTemplate" />, or an empty string.
		/// </returns>
		public static string GetPreparationTemplate(Realm realm, string templateName)
		{
			// Takes the first preparation template with this exact name; no match or a null Value
			// yields an empty string, which GetOrCreate treats as not found.
			return realm.All<RTemplate>()
				.FirstOrDefault(s => s.Name == templateName && s.TemplateType == TemplateType.Preparation)?.Value
					?? string.Empty;
		}

		/// <summary>
		/// Gets the printer templates by category.
		/// </summary>
		/// <param name="realm">The realm.</param>
		/// <param name="category">The printer template category.</param>
		/// <returns>
		/// The list of <see cref="RTemplate" /> for the specified realm and category.
		/// </returns>
		public static List<RTemplate> GetPrinterTemplates(Realm realm, PrinterTemplateCategories category)
		{
			// Category is stored as a string, so the enum name is compared; an empty result makes
			// GetOrCreate report MissingPrinterTemplate.
			var strCategory = category.ToString();
			return realm.All<RTemplate>()
				.Where(s => s.TemplateType == TemplateType.Print && s.Category == strCategory).ToList();
		}
	}
}

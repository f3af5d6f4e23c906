/*
 * Picks the concrete class to create when JSON is read into one of four abstract transmission base
 * types, by checking which properties the JSON object has. LegacyContractResolver attaches the
 * matching creation converter to that type's contract. Each Create inspects the buffered object,
 * matching property names case-insensitively, and JsonCreationConverter then populates the
 * instance it returns.
 */
using Evribex.Tracking.Repository.Transmission.Interfaces.Objects;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;

namespace Evribex.Tracking.Logistic.Behaviors.Json {
	public class LegacyContractResolver : DefaultContractResolver {

		/// <summary>
		/// Lookup is by exact type, so subtypes get no converter. The concrete object a converter
		/// creates is therefore populated with its own contract and does not pass through a
		/// converter again.
		/// </summary>
		private static readonly Dictionary<Type, JsonConverter> converters = new Dictionary<Type, JsonConverter> {
			[typeof(BusinessEntityBase)] = new TransmissionBusinessEntityBaseCreationConverter(),
			[typeof(DocumentBase)] = new TransmissionDocumentBaseCreationConverter(),
			[typeof(ItemBase)] = new TransmissionItemBaseCreationConverter(),
			[typeof(QuantityElementBase)] = new QuantityElementConverter()
		};

		protected override JsonObjectContract CreateObjectContract(Type objectType) {
			var objectContract = base.CreateObjectContract(objectType);
			if (converters.TryGetValue(objectType, out var converter)) {
				objectContract.Converter = converter;
			}

			return objectContract;
		}
	}

	public class QuantityElementConverter : JsonCreationConverter<QuantityElement> {
		protected override QuantityElement Create(Type objectType, JObject jsonObject) {
			// Presence of trackedQuantity alone decides, even when its value is JSON null.
			return jsonObject.GetValue("trackedQuantity", StringComparison.OrdinalIgnoreCase) != null ? new QuantityElementWithTracking() : new QuantityElement();
		}
	}

	public class TransmissionBusinessEntityBaseCreationConverter : JsonCreationConverter<BusinessEntityBase> {
		protected override BusinessEntityBase Create(Type objectType, JObject jsonObject) {
			// An object with key becomes BusinessEntityKey. Otherwise name, address1, city and
			// country must all be non-empty for BusinessEntity, so an object with only name and
			// city becomes BusinessEntityCode.
			return jsonObject.GetValue("key", StringComparison.OrdinalIgnoreCase) != null
				? (BusinessEntityBase)new BusinessEntityKey()
				: string.IsNullOrEmpty(jsonObject.GetValue("name", StringComparison.OrdinalIgnoreCase)?.ToString()) ||
				  string.IsNullOrEmpty(jsonObject.GetValue("address1", StringComparison.OrdinalIgnoreCase)?.ToString()) ||
				  string.IsNullOrEmpty(jsonObject.GetValue("city", StringComparison.OrdinalIgnoreCase)?.ToString()) ||
				  string.IsNullOrEmpty(jsonObject.GetValue("country", StringComparison.OrdinalIgnoreCase)?.ToString()) ? new BusinessEntityCode() : new BusinessEntity();
		}
	}

	public class TransmissionDocumentBaseCreationConverter : JsonCreationConverter<DocumentBase> {
		protected override DocumentBase Create(Type objectType, JObject jsonObject) {
			// if no creation date, then the created one has to be the Document with creationDate=null
			if (jsonObject.GetValue("creationDateTime", StringComparison.OrdinalIgnoreCase) != null || jsonObject.GetValue("stockOwnerCode", StringComparison.OrdinalIgnoreCase) != null) {
				return new DocumentReference();
			}

			// documentDateTime is rewritten in the buffered object before it is populated into the
			// Document, so the property receives "yyyy-MM-dd HH:mm:ss zzz" text. A value that
			// doesn't parse as DateTimeOffset throws.
			var prop = jsonObject.Property("documentDateTime", StringComparison.OrdinalIgnoreCase);
			if (prop != null) {
				var parsedDateTime = JsonConvert.DeserializeObject<DateTimeOffset>(prop.Value.ToString(Formatting.None));
				prop.Value = parsedDateTime.ToString("yyyy-MM-dd HH:mm:ss zzz");
			}

			return new Document();
		}
	}

	public class TransmissionItemBaseCreationConverter : JsonCreationConverter<ItemBase> {
		protected override ItemBase Create(Type objectType, JObject jsonObject) {

			// Checks run in order and the first match wins, so an object with both productCode and
			// quantity becomes ItemQuantity.
			if (jsonObject.GetValue("itemCode", StringComparison.OrdinalIgnoreCase) != null) {
				return new ScannerSynchronizationItem();
			}

			if (jsonObject.GetValue("quantity", StringComparison.OrdinalIgnoreCase) != null) {
				return new ItemQuantity();
			}
			if (jsonObject.GetValue("packageQuantity", StringComparison.OrdinalIgnoreCase) != null) {
				return new ItemQuantity();
			}

			if (jsonObject.GetValue("productCode", StringComparison.OrdinalIgnoreCase) != null) {
				return jsonObject.GetValue("productionDateTime", StringComparison.OrdinalIgnoreCase) != null
					? (ItemBase)new CommissionedItem()
					: new DeterminedItem();
			}

			return jsonObject.GetValue("barcode", StringComparison.OrdinalIgnoreCase) != null ? new DeterminedItem() : (ItemBase)new Item();
		}
	}
}

/*
 * Reads a JSON object whole, lets Create choose the instance, then fills that instance from a new
 * reader over the buffered object. A JSON null, or a null from Create, yields null. Writing defers
 * to the serializer, and because CanConvert accepts every type, attachment decides where the
 * converter applies.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Evribex.Tracking.Logistic {
	public abstract class JsonCreationConverter<T> : JsonConverter {
		protected abstract T Create(Type objectType, JObject jsonObject);

		public override bool CanConvert(Type objectType) {
			return true;
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
			if (reader.TokenType == JsonToken.Null) {
				return null;
			}

			// Load JObject from stream
			var jsonObject = JObject.Load(reader);

			// Create target object based on JObject
			var target = this.Create(objectType, jsonObject);
			if (target == null) {
				return null;
			}

			// Populate the object properties
			serializer.Populate(jsonObject.CreateReader(), target);

			return target;
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
			serializer.Serialize(writer, value);
		}
	}
}

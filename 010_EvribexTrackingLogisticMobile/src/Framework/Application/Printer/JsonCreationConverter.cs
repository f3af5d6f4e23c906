/*
 * Lets Newtonsoft deserialize values declared as an interface or abstract type: ReadJson loads the
 * whole JSON object, asks the subclass's Create for a concrete instance, then fills that instance
 * from the same object. Writing is switched off, so serialization uses the default behaviour.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Evribex.Tracking.Logistic.Mobile.Framework.Application.Printer
{
    /// <summary>
    /// Create the correct Printer, because the interface can't be instantiated.
    /// </summary>
    public abstract class JsonCreationConverter<T> : JsonConverter
    {
        protected abstract T Create(Type objectType, JObject jObject);

        public override bool CanConvert(Type objectType)
        {
            return typeof(T).IsAssignableFrom(objectType);
        }

        /// <summary>
        /// Because CanWrite is false, the serializer writes these objects itself and WriteJson is
        /// not called.
        /// </summary>
        public override bool CanWrite => false;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Loading into a JObject first lets Create inspect fields such as a type marker, while
            // a fresh reader over the same object still feeds Populate.
            var jObject = JObject.Load(reader);

            var target = Create(objectType, jObject);
            // A null from Create skips population and is returned as the result.
            if (target != null)
            {
                serializer.Populate(jObject.CreateReader(), target);
            }

            return target;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException("JsonCreationConverter should only be used while deserializing.");
        }
    }
}

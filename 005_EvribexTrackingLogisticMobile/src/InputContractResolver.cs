/*
 * Extends the Json.NET default contract resolver so that the object contracts for Option and Input
 * carry OptionTypeConverter and InputTypeConverter as their converters. Every other type keeps the
 * default contract unchanged.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class InputContractResolver : DefaultContractResolver
    {
        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            var contract = base.CreateObjectContract(objectType);

            if (objectType == typeof(Option))
            {
                contract.Converter = Activator.CreateInstance(typeof(OptionTypeConverter)) as JsonConverter;
            }

            if (objectType == typeof(Input))
            {
                contract.Converter = Activator.CreateInstance(typeof(InputTypeConverter)) as JsonConverter;
            }

            return contract;
        }
    }
}

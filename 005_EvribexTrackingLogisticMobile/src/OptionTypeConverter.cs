/*
 * Builds an Option from a JSON object, using "key" as Code and "value" as Name, which the Name
 * setter passes through GetTranslatedValueFromResource. A missing field or a conversion error
 * yields an empty Option rather than null.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class OptionTypeConverter : JsonCreationConverter<Option>
    {
        protected override Option Create(Type objectType, JObject jsonObject)
        {
            try
            {
                string key = (string)jsonObject["key"];
                string val = (string)jsonObject["value"];

                if (key == null || val == null)
                {
                    return new Option();
                }

                return new Option { Code = key, Name = val };
            }
            catch (Exception)
            {
                return new Option();
            }
        }
    }
}

/*
 * Read-only Json.NET converter that fills an object one property at a time. It treats each
 * property's JsonProperty name, or else its own name, as a JSONPath into the loaded JSON object,
 * so nested values can land on flat properties. It applies only through a [JsonConverter]
 * attribute, and writing falls back to the serializer's default.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Reflection;

/// <summary>
/// JSON.NET extension methods and custom converters.
/// </summary>

namespace BodyshopPartner.Utils
{
    class JsonPathConverter : JsonConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jo = JObject.Load(reader);
            // The target type needs a public parameterless constructor, or
            // Activator.CreateInstance throws.
            object targetObj = Activator.CreateInstance(objectType);

            foreach (PropertyInfo prop in objectType.GetProperties().Where(p => p.CanRead && p.CanWrite))
            {
                JsonPropertyAttribute att = prop.GetCustomAttributes(true)
                                                .OfType<JsonPropertyAttribute>()
                                                .FirstOrDefault();

                string jsonPath = (att != null ? att.PropertyName : prop.Name);
                // For example, a property marked [JsonProperty("owner.name")] receives the value
                // at jo["owner"]["name"].
                JToken token = jo.SelectToken(jsonPath);

                // Missing or JSON-null tokens leave the property at its constructed default.
                if (token != null && token.Type != JTokenType.Null)
                {
                    object value = token.ToObject(prop.PropertyType, serializer);
                    prop.SetValue(targetObj, value, null);
                }
            }

            return targetObj;
        }

        public override bool CanConvert(Type objectType)
        {
            // CanConvert is not called when [JsonConverter] attribute is used
            return false;
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}

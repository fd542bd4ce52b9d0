/*
 * Covers two helpers: JsonExtensions.RemovePropertiesByValue, expected to strip matching
 * properties from nested objects and from objects inside arrays, and JsonPathConverter, expected
 * to read a dotted JsonProperty name as a path into nested objects.
 */
using BodyshopPartner.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BodyshopPartner.Tests
{
    public class JsonTests
    {
        [Fact]
        public void RemovePropertiesByValueDropsEmptyStringsAtEveryDepth()
        {
            var job = JObject.Parse(@"{""clm_no"": """", ""ownr_fn"": ""Jane"", ""ded_amt"": 0, ""vehicle"": {""data"": {""v_vin"": """", ""v_make_desc"": ""Honda""}}, ""joblines"": [{""oem_partno"": """", ""line_desc"": ""Bumper""}]}");

            // Only empty string tokens match, so ded_amt, an integer 0, is kept while clm_no,
            // v_vin and oem_partno are removed.
            JsonExtensions.RemovePropertiesByValue(job, v => v.Type == JTokenType.String && string.IsNullOrEmpty((string)v.Value));

            Assert.True(JToken.DeepEquals(JObject.Parse(@"{""ownr_fn"": ""Jane"", ""ded_amt"": 0, ""vehicle"": {""data"": {""v_make_desc"": ""Honda""}}, ""joblines"": [{""line_desc"": ""Bumper""}]}"), job));
        }

        [JsonConverter(typeof(JsonPathConverter))]
        private class Vehicle
        {
            [JsonProperty("vehicle.data.v_vin")]
            public string Vin { get; set; }

            /// <summary>
            /// This property has no JsonProperty, so it is expected to be read from the top-level
            /// Plate_no by its own name.
            /// </summary>
            public string Plate_no { get; set; }
        }

        [Fact]
        public void JsonPathConverterReadsNestedPaths()
        {
            var vehicle = JsonConvert.DeserializeObject<Vehicle>(@"{""vehicle"": {""data"": {""v_vin"": ""1HGCM82633A004352""}}, ""Plate_no"": ""ABC123""}");

            Assert.Equal("1HGCM82633A004352", vehicle.Vin);
            Assert.Equal("ABC123", vehicle.Plate_no);
        }
    }
}

/*
 * Json.NET tree helpers: DescendantsAndSelf walks any token, including null or a leaf, and
 * RemovePropertiesByValue uses it to delete the properties whose values a predicate picks.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// JSON.NET extension methods and custom converters.
/// </summary>

namespace BodyshopPartner.Utils
{
    public static class JsonExtensions
    {
        public static IEnumerable<JToken> DescendantsAndSelf(this JToken node)
        {
            if (node == null)
            {
                return Enumerable.Empty<JToken>();
            }
            var container = node as JContainer;
            if (container != null)
            {
                return container.DescendantsAndSelf();
            }
            else
            {
                return new[] { node };
            }
        }

        public static void RemovePropertiesByValue(this JToken root, Predicate<JValue> filter)
        {
            // Matches are copied with ToList first, because removing nodes mid-walk would break
            // the enumeration. Array elements are skipped, so a null-value filter on
            // {"a":null,"b":[null]} drops "a" and keeps "b".
            foreach (var value in root.DescendantsAndSelf().OfType<JValue>().Where(v => v.Parent is JProperty && filter(v)).ToList())
            {
                value.Parent.Remove();
            }
        }
    }
}

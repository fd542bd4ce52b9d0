using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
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
    }
}

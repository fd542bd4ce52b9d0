/*
 * Holds process-wide static values: the GraphQL endpoint, copied once from settings when the type
 * loads, plus the shop id and region that BodyshopQueries fills in after sign-in.
 */
using BodyshopPartner.Properties;
using Newtonsoft.Json.Linq;

namespace BodyshopPartner
{
    public static class AppMetaData
    {
        public static string graphQlEndpoint = Settings.Default.GraphQlEndpoint;
        public static string ActiveShopId;
        public static string ShopRegion;
        public static JObject CiecaOpCodes;
    }
}

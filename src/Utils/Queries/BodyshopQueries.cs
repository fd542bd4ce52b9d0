/*
 * Queries the bodyshops associated with a user's email and stores the first one's id and
 * region_config in AppMetaData, where the rest of the app reads them.
 */
using System.Threading.Tasks;

using GraphQL;

namespace BodyshopPartner.Utils.Queries
{
    public static class BodyshopQueries
    {
        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public static async Task GetActiveShop(string email)
        {
            var query = new GraphQLRequest
            {
                Query = @"query QUERY_BODYSHOP_BY_USER($email: String!) {
                                bodyshops(where: {associations: {useremail: {_eq: $email}}}) {
                                    id
                                    region_config
                                }
                            }",
                Variables = new
                {
                    email
                }
            };

            dynamic Response = await GraphQL.ExecuteQuery(query);
            // Only the first matching shop is used; if the result list is empty this indexing
            // fails, and the exception propagates up through Auth.Login to the caller that is
            // signing in.
            AppMetaData.ActiveShopId = Response.bodyshops[0].id.Value;
            AppMetaData.ShopRegion = Response.bodyshops[0].region_config.Value;
            logger.Debug("Active shop {0}, region {1}", AppMetaData.ActiveShopId, AppMetaData.ShopRegion);
        }
    }
}

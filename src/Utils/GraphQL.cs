/*
 * Sends GraphQL requests to AppMetaData.graphQlEndpoint using the current Firebase bearer token
 * and returns the response data as a dynamic value, or throws. ExecuteQuery builds a new client
 * for each request through CreateGQLClient and disposes it when the request is done. If the server
 * reports errors, their text is joined into the exception message, and if any message mentions
 * JWTExpired the token is refreshed before the throw. The failed request is not sent again.
 */
using GraphQL;
using GraphQL.Client.Http;
using GraphQL.Client.Serializer.Newtonsoft;
using NLog;
using System.Threading.Tasks;
using System;
using System.Linq;

namespace BodyshopPartner.Utils
{
    public static class GraphQL
    {
        static private Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The Authorization header is read when the client is built, so each call gets whatever
        /// token Auth holds at that moment.
        /// </summary>
        public static GraphQLHttpClient CreateGQLClient() => new GraphQLHttpClient(AppMetaData.graphQlEndpoint, new NewtonsoftJsonSerializer())
        {
            HttpClient =
            {
                DefaultRequestHeaders =
                {
                    {"Authorization", $"Bearer {Auth.authlink.FirebaseToken}"}
                }
            }
        };

        /// <summary>
        /// Generic method to build and execute a GQLRequest with an authenticated client connection
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static async Task<dynamic> ExecuteQuery(GraphQLRequest request)
        {
            using (var connection = CreateGQLClient())
            {
                logger.Trace("Firing GQL Query: {0} {1}", request.Query.ToString(), request.Variables);
                var response = await connection.SendQueryAsync<dynamic>(request);

                // Any non-null error array takes this path, even if the response also carries
                // data, and that data is dropped.
                if (response.Errors != null)
                {
                    var exceptionString = "";
                    var jwtExpired = false;

                    logger.Error("Error executing query.");

                    Array.ForEach(response.Errors, x =>
                    {
                        logger.Error(x.Message);

                        if (x.Message.Contains("JWTExpired"))
                        {
                            jwtExpired = true;
                        }

                        // Each error's string form is followed by a semicolon, so two errors give
                        // "first;second;".
                        exceptionString += $"{x}" + ";";
                    });

                    if (jwtExpired)
                    {
                        // The refresh only gets a new token ready for later calls; the exception
                        // below is still thrown, so the caller has to retry.
                        await Auth.Refresh();
                    }

                    logger.Error($"---------------------");
                    throw new Exception(exceptionString);
                }
                else
                {
                    return response.Data;
                }
            }
        }
    }
}

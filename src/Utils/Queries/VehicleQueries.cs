/*
 * Looks up a vehicle's id by VIN through a GraphQL query. It returns the id's underlying value for
 * the first match, an empty string when the result list is empty, and null for an empty VIN or any
 * other failure.
 */
using System;
using System.Threading.Tasks;

using GraphQL;
using Newtonsoft.Json.Linq;
using NLog;

namespace BodyshopPartner.Utils.Queries
{
    public static class VehicleQueries
    {
        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public static async Task<string> GetVehicleUuidByVin(string vin)
        {
            if (String.IsNullOrEmpty(vin))
                return null;

            // The anonymous member vin supplies the $vin variable of the query.
            var query = new GraphQLRequest
            {
                Query = @"query QUERY_VEHICLE_BY_VIN($vin: String!) {
                                vehicles(where: {v_vin: {_eq: $vin}}) {
                                    id
                                }
                            }",
                Variables = new
                {
                    vin
                }
            };

            try
            {
                dynamic Response = await GraphQL.ExecuteQuery(query);

                // Just return vehicle if found (assume its the first one)
                return Response.vehicles?[0]?.id?.Value;
            }
            catch (System.ArgumentOutOfRangeException e)
            {
                logger.Trace(e, "No vehicles returned in GQL query.");
                // Returning an empty string rather than null lets a caller tell "no matching
                // vehicle" apart from a failed query.
                return "";
            }
            catch (Exception e)
            {
                logger.Error(e, "Querying for vehicle by VIN failed.");
                return null;
            }
        }
    }
}

/*
 * Looks up a job's id by claim number through a GraphQL query and returns it as a string. It
 * returns null when the claim number is empty, nothing matches, or the query fails.
 */
using System;
using System.Threading.Tasks;

using GraphQL;
using Newtonsoft.Json.Linq;

namespace BodyshopPartner.Utils.Queries
{
    class JobsQueries
    {
        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public static async Task<string> CheckSupplementByClaimNo(string ClmNo)
        {
            if (String.IsNullOrEmpty(ClmNo))
                return null;

            // The anonymous member clm_no must match the $clm_no variable in the query text.
            var query = new GraphQLRequest
            {
                Query = @"query QUERY_JOB_BY_CLM_NO($clm_no: String!) {
                              jobs(where: {clm_no: {_eq: $clm_no}}) {
                                id
                              }
                            }",
                Variables = new
                {
                    clm_no = ClmNo
                }
            };

            try
            {
                // Only the first matching job's id is used. An ArgumentOutOfRangeException from
                // indexing the result is logged at Trace level as an empty result, other errors at
                // Error level, and both give null.
                dynamic Response = await GraphQL.ExecuteQuery(query);
                // Just return supplement if found (assume its the first one)
                return Response.jobs?[0].id;
            }
            catch (System.ArgumentOutOfRangeException e)
            {
                logger.Trace(e, "No jobs returned in GQL query.");
                return null;
            }
            catch (Exception e)
            {
                logger.Error(e, "Querying for jobs by clm_no failed.");
                return null;
            }
        }
    }
}

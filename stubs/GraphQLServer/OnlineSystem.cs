// Stand-in for the shop's online system (a GraphQL server that can't be had here): answers the documents
// BodyshopPartner sends, over tables held in memory and seeded from a JSON file.
using GraphQL;
using GraphQL.NewtonsoftJson;
using GraphQL.Resolvers;
using GraphQL.Transport;
using GraphQL.Types;
using GraphQL.Utilities;
using GraphQLParser.AST;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace GraphQLServer
{
    public class OnlineSystem
    {
        private const string TypeDefinitions = @"
scalar jsonb
input String_comparison_exp { _eq: String }
input masterdata_bool_exp { key: String_comparison_exp }
input vehicles_bool_exp { v_vin: String_comparison_exp }
input jobs_bool_exp { clm_no: String_comparison_exp }
input associations_bool_exp { useremail: String_comparison_exp }
input bodyshops_bool_exp { associations: associations_bool_exp }
type masterdata { key: String value: String }
type vehicles { id: String v_vin: String }
type jobs { id: String clm_no: String }
type bodyshops { id: String shopname: String region_config: String }
type available_jobs { id: String clm_no: String bodyshopid: String }
type available_jobs_mutation_response { affected_rows: Int returning: [available_jobs!]! }
enum available_jobs_constraint { available_jobs_pkey available_jobs_clm_no_bodyshopid_key }
enum available_jobs_update_column { bodyshopid cieca_id clm_amt clm_no est_data ins_co_nm issupplement jobid ownr_name source_system supplement_number uploaded_by vehicle_info }
input available_jobs_on_conflict { constraint: available_jobs_constraint! update_columns: [available_jobs_update_column!]! }
input available_jobs_insert_input { bodyshopid: String cieca_id: String clm_amt: Float clm_no: String est_data: jsonb ins_co_nm: String issupplement: Boolean jobid: String ownr_name: String source_system: String supplement_number: Int uploaded_by: String vehicle_info: String }
type Query {
  masterdata(where: masterdata_bool_exp): [masterdata!]!
  vehicles(where: vehicles_bool_exp): [vehicles!]!
  jobs(where: jobs_bool_exp): [jobs!]!
  bodyshops(where: bodyshops_bool_exp): [bodyshops!]!
}
type Mutation {
  insert_available_jobs(objects: [available_jobs_insert_input!]!, on_conflict: available_jobs_on_conflict): available_jobs_mutation_response
}";

        private readonly JObject tables;
        private readonly ISchema schema;
        private readonly GraphQLSerializer serializer = new GraphQLSerializer();
        private HttpListener listener;

        public OnlineSystem(string seedJson)
        {
            tables = JObject.Parse(seedJson);
            schema = Schema.For<RowSchemaBuilder>(TypeDefinitions, builder =>
            {
                foreach (var table in new[] { "masterdata", "vehicles", "jobs", "bodyshops" })
                {
                    builder.Types.For("Query").FieldFor(table).Resolver = new FuncFieldResolver<object>(context => Select(table, context.GetArgument<object>("where")));
                }
                builder.Types.For("Mutation").FieldFor("insert_available_jobs").Resolver = new FuncFieldResolver<object>(InsertAvailableJobs);
            });
            schema.RegisterType(new JsonbGraphType());
        }

        public void Start(int port)
        {
            listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    await Answer(context);
                }
            });
        }

        public void Stop()
        {
            listener.Stop();
        }

        private async Task Answer(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream))
            {
                body = await reader.ReadToEndAsync();
            }
            var request = serializer.Deserialize<GraphQLRequest>(body);
            var result = await new DocumentExecuter().ExecuteAsync(options =>
            {
                options.Schema = schema;
                options.Query = request.Query;
                options.Variables = request.Variables;
                options.ThrowOnUnhandledException = false;
            });
            context.Response.ContentType = "application/json";
            await serializer.WriteAsync(context.Response.OutputStream, result);
            context.Response.Close();
        }

        private JToken[] Select(string table, object where)
        {
            return tables[table].Where(row => Matches(row, where)).ToArray();
        }

        private static bool Matches(JToken value, object condition)
        {
            if (condition == null)
            {
                return true;
            }
            if (value is JArray array)
            {
                return array.Any(item => Matches(item, condition));
            }
            return ((IDictionary<string, object>)condition).All(c => c.Key == "_eq"
                ? JToken.DeepEquals(value, c.Value == null ? JValue.CreateNull() : JToken.FromObject(c.Value))
                : value != null && Matches(value[c.Key], c.Value));
        }

        private object InsertAvailableJobs(IResolveFieldContext context)
        {
            var onConflict = context.GetArgument<Dictionary<string, object>>("on_conflict");
            var stored = new JArray();
            lock (tables)
            {
                var availableJobs = (JArray)(tables["available_jobs"] ?? (tables["available_jobs"] = new JArray()));
                foreach (var input in context.GetArgument<List<object>>("objects"))
                {
                    var job = JObject.FromObject(input);
                    var existing = onConflict != null && (string)onConflict["constraint"] == "available_jobs_clm_no_bodyshopid_key"
                        ? availableJobs.OfType<JObject>().FirstOrDefault(row => (string)row["clm_no"] == (string)job["clm_no"] && (string)row["bodyshopid"] == (string)job["bodyshopid"])
                        : null;
                    if (existing == null)
                    {
                        job["id"] = Guid.NewGuid().ToString();
                        availableJobs.Add(job);
                        existing = job;
                    }
                    else
                    {
                        foreach (string column in (IEnumerable<object>)onConflict["update_columns"])
                        {
                            existing[column] = job[column];
                        }
                    }
                    Console.WriteLine("Stored available job: " + existing);
                    stored.Add(existing);
                }
            }
            return new JObject { ["affected_rows"] = stored.Count, ["returning"] = stored };
        }

        private class RowSchemaBuilder : SchemaBuilder
        {
            protected override FieldType ToFieldType(string parentTypeName, GraphQLFieldDefinition fieldDef)
            {
                var field = base.ToFieldType(parentTypeName, fieldDef);
                if (parentTypeName != "Query" && parentTypeName != "Mutation")
                {
                    field.Resolver = new FuncFieldResolver<object>(context => ((JObject)context.Source)[context.FieldDefinition.Name]?.ToObject<object>());
                }
                return field;
            }
        }

        private class JsonbGraphType : ScalarGraphType
        {
            public JsonbGraphType()
            {
                Name = "jsonb";
            }

            public override object ParseValue(object value) => value;

            public override object ParseLiteral(GraphQLValue value) => throw new NotSupportedException("jsonb is read from variables.");

            public override object Serialize(object value) => value;
        }
    }
}

// Stand-in for the GraphQL.Client and GraphQL.Client.Serializer.Newtonsoft packages (not served here):
// posts a GraphQL request as JSON and reads its data and errors.
using GraphQL.Client.Serializer.Newtonsoft;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace GraphQL
{
    public class GraphQLRequest
    {
        [JsonProperty("query")]
        public string Query { get; set; }

        [JsonProperty("variables")]
        public object Variables { get; set; }
    }

    /// <summary>
    /// The library's GraphQLError also carries locations, path and extensions, but this stub reads
    /// only the message.
    /// </summary>
    public class GraphQLError
    {
        [JsonProperty("message")]
        public string Message { get; set; }

        public override string ToString() => Message;
    }

    /// <summary>
    /// The library's response also carries extensions, but this stub keeps only data and errors.
    /// </summary>
    public class GraphQLResponse<T>
    {
        public T Data { get; set; }

        public GraphQLError[] Errors { get; set; }
    }
}

namespace GraphQL.Client.Serializer.Newtonsoft
{
    public class NewtonsoftJsonSerializer
    {
        public string SerializeRequest(GraphQLRequest request) => JsonConvert.SerializeObject(request);

        public GraphQLResponse<T> DeserializeResponse<T>(string json)
        {
            var response = JObject.Parse(json);
            var data = response["data"];
            return new GraphQLResponse<T>
            {
                Data = data == null || data.Type == JTokenType.Null ? default(T) : data.ToObject<T>(),
                Errors = response["errors"]?.ToObject<GraphQLError[]>()
            };
        }
    }
}

namespace GraphQL.Client.Http
{
    public class GraphQLHttpClient : IDisposable
    {
        private readonly string endpoint;
        private readonly NewtonsoftJsonSerializer serializer;

        public GraphQLHttpClient(string endpoint, NewtonsoftJsonSerializer serializer)
        {
            this.endpoint = endpoint;
            this.serializer = serializer;
        }

        public HttpClient HttpClient { get; } = new HttpClient();

        public async Task<GraphQLResponse<T>> SendQueryAsync<T>(GraphQLRequest request)
        {
            var content = new StringContent(serializer.SerializeRequest(request), Encoding.UTF8, "application/json");
            var response = await HttpClient.PostAsync(endpoint, content);
            return serializer.DeserializeResponse<T>(await response.Content.ReadAsStringAsync());
        }

        public void Dispose()
        {
            HttpClient.Dispose();
        }
    }
}

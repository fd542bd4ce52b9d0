// Stand-in for the SimpleHTTP package (not served here): routes and serves requests on System.Net.HttpListener.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SimpleHttp
{
    public static class Route
    {
        private static readonly List<Tuple<string, string, Action<HttpListenerRequest, HttpListenerResponse, Dictionary<string, string>>>> routes =
            new List<Tuple<string, string, Action<HttpListenerRequest, HttpListenerResponse, Dictionary<string, string>>>>();

        public static void Add(string path, Action<HttpListenerRequest, HttpListenerResponse, Dictionary<string, string>> action, string method = "GET")
        {
            routes.Add(Tuple.Create(method, path, action));
        }

        public static Task OnHttpRequestAsync(HttpListenerRequest request, HttpListenerResponse response)
        {
            // Paths match here only by exact text, and the argument dictionary is always empty,
            // whereas SimpleHTTP fills it from {name} placeholders in the route pattern.
            var route = routes.FirstOrDefault(r => r.Item1 == request.HttpMethod && r.Item2 == request.Url.AbsolutePath);
            if (route == null)
            {
                response.StatusCode = 404;
                response.Close();
            }
            else
            {
                route.Item3(request, response, new Dictionary<string, string>());
            }
            return Task.CompletedTask;
        }
    }

    public static class HttpServer
    {
        public static async Task ListenAsync(int port, CancellationToken token, Func<HttpListenerRequest, HttpListenerResponse, Task> onHttpRequestAsync)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://+:{port}/");
            listener.Start();
            using (token.Register(listener.Stop))
            {
                while (!token.IsCancellationRequested)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await listener.GetContextAsync();
                    }
                    catch (HttpListenerException) when (token.IsCancellationRequested)
                    {
                        break;
                    }
                    var _ = Task.Run(() => onHttpRequestAsync(context.Request, context.Response));
                }
            }
        }
    }

    public static class ResponseExtensions
    {
        public static HttpListenerResponse WithCORS(this HttpListenerResponse response)
        {
            response.AddHeader("Access-Control-Allow-Origin", "*");
            response.AddHeader("Access-Control-Allow-Methods", "GET, POST, PUT, DELETE, OPTIONS");
            response.AddHeader("Access-Control-Allow-Headers", "Content-Type, Accept, Authorization, X-Requested-With");
            return response;
        }

        public static void AsText(this HttpListenerResponse response, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            response.ContentType = "text/plain; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}

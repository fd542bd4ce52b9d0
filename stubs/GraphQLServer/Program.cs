// Starts the stand-in online system (OnlineSystem) on a port given as the first argument, seeded from a JSON file.
using System;
using System.IO;

namespace GraphQLServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = int.Parse(args[0]);
            var seed = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample-data.json");
            new OnlineSystem(File.ReadAllText(seed)).Start(port);
            Console.WriteLine($"Serving GraphQL at http://127.0.0.1:{port}/v1/graphql; Enter stops.");
            Console.ReadLine();
        }
    }
}

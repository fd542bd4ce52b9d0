/*
 * Runs Auth and the query helpers against an in-process OnlineSystem seeded with one bodyshop
 * associated with the test user's email, one vehicle and one job. The constructor gets a free
 * loopback port by binding a TcpListener to port 0 and releasing it, then starts the server there
 * and points AppMetaData.graphQlEndpoint at it. Dispose stops the server after each test.
 */
using BodyshopPartner.Utils;
using BodyshopPartner.Utils.Queries;
using Firebase.Auth;
using GraphQL;
using GraphQLServer;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace BodyshopPartner.Tests
{
    public class OnlineSystemTests : IDisposable
    {
        private readonly OnlineSystem server = new OnlineSystem(@"{
            ""bodyshops"": [{""id"": ""shop-1"", ""region_config"": ""CA_BC"", ""associations"": [{""useremail"": ""shop@example.com""}]}],
            ""vehicles"": [{""id"": ""vehicle-1"", ""v_vin"": ""1HGCM82633A004352""}],
            ""jobs"": [{""id"": ""job-1"", ""clm_no"": ""CLM-1001""}]
        }");

        public OnlineSystemTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server.Start(port);
            // The listener's prefix is the port's root, so requests to the /v1/graphql path reach
            // it.
            AppMetaData.graphQlEndpoint = $"http://127.0.0.1:{port}/v1/graphql";
        }

        [Fact]
        public async Task SignInFillsTheActiveShop()
        {
            await Auth.Login("shop@example.com", "secret");

            Assert.Equal("shop@example.com", Auth.authlink.User.Email);
            Assert.Equal("shop-1", AppMetaData.ActiveShopId);
            Assert.Equal("CA_BC", AppMetaData.ShopRegion);
            await Assert.ThrowsAsync<FirebaseAuthException>(() => Auth.Login("shop@example.com", ""));
        }

        [Fact]
        public async Task QueriesFindVehiclesAndJobs()
        {
            await Auth.Login("shop@example.com", "secret");

            Assert.Equal("vehicle-1", await VehicleQueries.GetVehicleUuidByVin("1HGCM82633A004352"));
            // An unknown VIN is expected to give an empty string, but an empty claim number is
            // expected to give null.
            Assert.Equal("", await VehicleQueries.GetVehicleUuidByVin("UNKNOWNVIN"));
            Assert.Equal("job-1", await JobsQueries.CheckSupplementByClaimNo("CLM-1001"));
            Assert.Null(await JobsQueries.CheckSupplementByClaimNo(""));
            // The schema has no field named nothing, so execution reports an error, and
            // ExecuteQuery is expected to raise it as an Exception that carries the message.
            var error = await Assert.ThrowsAsync<Exception>(() => Utils.GraphQL.ExecuteQuery(new GraphQLRequest { Query = "{ nothing }" }));
            Assert.Contains("nothing", error.Message);
        }

        public void Dispose()
        {
            server.Stop();
        }
    }
}

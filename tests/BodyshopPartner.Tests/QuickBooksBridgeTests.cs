/*
 * The first test starts HTTPServer.InitHttpServer on a thread with a logging callback and sends it
 * an OPTIONS request. It then checks the CORS headers and the log lines. The second test passes
 * two qbXML replies to ParseResponseXml and checks the status code, message, severity and response
 * element name read from each.
 */
using BodyshopPartner.Utils;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xunit;

namespace BodyshopPartner.Tests
{
    public class QuickBooksBridgeTests
    {
        [Fact]
        public async Task HttpServerAnswersTheWebSitesPing()
        {
            var log = new ConcurrentQueue<string>();
            // The thread is a background thread, so the server cannot keep the test process alive
            // after the tests end.
            new Thread(() => HTTPServer.InitHttpServer(log.Enqueue)) { IsBackground = true }.Start();

            using (var client = new HttpClient())
            {
                HttpResponseMessage response = null;
                // The server may not be listening yet, so a failed request is retried every 100
                // ms; the filter lets the 51st failure (tries = 50) propagate, after about five
                // seconds.
                for (var tries = 0; response == null; tries++)
                {
                    try
                    {
                        response = await client.SendAsync(new HttpRequestMessage(HttpMethod.Options, "http://127.0.0.1:1337/qb/"));
                    }
                    catch (HttpRequestException) when (tries < 50)
                    {
                        await Task.Delay(100);
                    }
                }

                Assert.True(response.IsSuccessStatusCode);
                Assert.Equal("*", response.Headers.GetValues("Access-Control-Allow-Origin").Single());
                Assert.Contains("POST", response.Headers.GetValues("Access-Control-Allow-Methods").Single());
            }
            // The whole log is compared, so an extra or reordered message fails the test.
            Assert.Equal(new[] { "Starting HTTP server...", "Received a ping from TalleLin.online" }, log);
        }

        [Fact]
        public void ParseResponseXmlReadsTheStatus()
        {
            var ok = QuickBooksInterop.ParseResponseXml(XDocument.Parse(
                @"<?xml version=""1.0""?><QBXML><QBXMLMsgsRs><InvoiceAddRs requestID=""7"" statusCode=""0"" statusSeverity=""Info"" statusMessage=""Status OK""><InvoiceRet /></InvoiceAddRs></QBXMLMsgsRs></QBXML>"));
            // This reply has no XML declaration and no requestID, and its message holds &quot;
            // entities, which XDocument decodes to plain quotes.
            var error = QuickBooksInterop.ParseResponseXml(XDocument.Parse(
                @"<QBXML><QBXMLMsgsRs><CustomerAddRs statusCode=""3100"" statusSeverity=""Error"" statusMessage=""The name &quot;Smith&quot; is already in use."" /></QBXMLMsgsRs></QBXML>"));

            Assert.Equal(new[] { "0", "Status OK", "Info", "InvoiceAddRs" }, new[] { ok.StatusCode, ok.StatusMessage, ok.StatusSeverity, ok.ResponseType });
            Assert.Equal(new[] { "3100", "The name \"Smith\" is already in use.", "Error", "CustomerAddRs" }, new[] { error.StatusCode, error.StatusMessage, error.StatusSeverity, error.ResponseType });
        }
    }
}

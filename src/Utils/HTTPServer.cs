/*
 * Runs a local HTTP server on port 1337 that takes a JSON list of QbXML requests at /qb/, runs
 * each one against QuickBooks and replies with a JSON list of results. InitHttpServer registers an
 * OPTIONS route for CORS preflight and a POST route, stores the caller's logging callback, then
 * blocks while the server listens. HandleQbPost parses the body, opens one QuickBooks connection
 * for the whole batch, records a result for each request, disconnects and sends the results back.
 * The remaining helpers read a request body as raw text, a string array or XML.
 */
using NLog;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using System.Xml.XPath;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using BodyshopPartner.Models;
using Newtonsoft.Json.Linq;

namespace BodyshopPartner.Utils
{
    public static class HTTPServer
    {
        /// <summary>
        /// Callback supplied by the caller that receives progress text meant for display, separate
        /// from the NLog logger.
        /// </summary>
        public delegate void HttpLogger(string s);
        private static HttpLogger hlog;
        private static Logger logger = LogManager.GetCurrentClassLogger();
        public static void InitHttpServer(HttpLogger HttpLogger)
        {
            // Answers the browser's preflight with CORS headers and an empty body so the
            // cross-origin POST can follow.
            Route.Add("/qb/", (req, res, props) =>
            {
                hlog("Received a ping from TalleLin.online");
                res.WithCORS();
                res.Close();
            }, "OPTIONS");

            Route.Add("/qb/", (req, res, props) =>
            {
                HandleQbPost(req, res);
            }, "POST");

            logger.Trace("Starting HTTP server...");
            hlog = HttpLogger;
            hlog("Starting HTTP server...");
            // Wait keeps the calling thread blocked for as long as the server listens, and no
            // cancellation token is passed.
            HttpServer.ListenAsync(
                1337,
                System.Threading.CancellationToken.None,
                Route.OnHttpRequestAsync).Wait();
        }

        private static void HandleQbPost(HttpListenerRequest req, HttpListenerResponse res)
        {
            logger.Trace("/qb/ - POST");
            hlog("Received QuickBooks Receivable request.");
            var qbRequests = ParseRequest(req);
            var qbResponseList = new List<QbResponseItem>();
            try
            {
                hlog("Connecting to QuickBooks. This may take a moment...");
                // A single connection serves every request in the batch and is closed after the
                // loop.
                QuickBooksInterop.ConnectToQuickBooks();
                foreach (var request in qbRequests)
                {
                    // The per-item catch records a failure for that Id and lets the rest of the
                    // batch continue.
                    try
                    {
                        hlog("Processing QuickBooks request. TalleLin Online Record ID:"+request.Id);
                        XDocument rawResponseXML = XDocument.Parse(QuickBooksInterop.ProcessQBXmlRequestUnManaged(request.QbXML));
                        var qbResponse =QuickBooksInterop.ParseResponseXml(rawResponseXML);
                        logger.Trace(rawResponseXML.ToString());
                        logger.Debug(qbResponse.ToString());
                        hlog(qbResponse.ToString());
                        // Status "0" always counts as success, and any other code counts only if
                        // the request lists it in OkStatusCodes, so "500" passes only when listed;
                        // the status message is kept even on success.
                        var responseItem = new QbResponseItem() {Id = request.Id, Success = qbResponse.StatusCode == "0" || request.OkStatusCodes.Contains(qbResponse.StatusCode), ErrorMessage = qbResponse.StatusMessage };
                       
                        qbResponseList.Add(responseItem);
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex, "Error encountered when processing QbXML Request.\n {0}",request.QbXML);
                        var responseItem = new QbResponseItem() { Id = request.Id, Success = false, ErrorMessage = ex.Message }; 
                        qbResponseList.Add(responseItem);
                    }
                    
                }

                // This runs only when connecting and the loop finish without throwing; if
                // ConnectToQuickBooks throws, control goes straight to the outer catch.
                QuickBooksInterop.DisconnectFromQuickBooks();
                hlog("Completed QuickBooks requests.");
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error encountered while processing QuickBooks requests.");
               
                hlog("Error encountered while processing QuickBooks requests.");
               
                // Id "-1" marks a failure not tied to any one request, and it can follow item
                // results already added, for example when disconnecting throws.
                qbResponseList.Add(new QbResponseItem() { Id = "-1", Success = false, ErrorMessage = ex.Message });
            }

            // Results are returned in request order as a JSON array, with CORS headers, whether
            // the batch succeeded or failed.
            res.WithCORS().AsText(JsonConvert.SerializeObject(qbResponseList));
        }

       

        /// <summary>
        /// Reads the whole body in the request's declared encoding and turns the JSON array into
        /// request items.
        /// </summary>
        public static List<QbRequestItem>ParseRequest(HttpListenerRequest req)
        {
            Stream body = req.InputStream;
            Encoding encoding = req.ContentEncoding;
            StreamReader reader = new StreamReader(body, encoding);

            string s = reader.ReadToEnd();

            body.Close();
            reader.Close();
            return JsonConvert.DeserializeObject<List<QbRequestItem>>(s);
        }
        /// <summary>
        /// Each array element is turned into its string form, so ["a",1] gives "a" and "1", and
        /// object elements come back as JSON text.
        /// </summary>
        public static string[] ParseBodyToArray(HttpListenerRequest req)
        {
            Stream body = req.InputStream;
            Encoding encoding = req.ContentEncoding;
            StreamReader reader = new StreamReader(body, encoding);

            string s = reader.ReadToEnd();

            body.Close();
            reader.Close();
            return JArray.Parse(s).Select(jv =>jv.ToString()).ToArray();
            
        }
        /// <summary>
        /// Returns the body text without parsing it.
        /// </summary>
        public static string ParseBodyToString(HttpListenerRequest req)
        {
            Stream body = req.InputStream;
            Encoding encoding = req.ContentEncoding;
            StreamReader reader = new StreamReader(body, encoding);

            string s = reader.ReadToEnd();

            body.Close();
           
            return s;
        }

        /// <summary>
        /// XDocument.Parse throws XmlException if the input is not well-formed XML.
        /// </summary>
        public static XDocument ParseStringToXml(string input)
        {
            return XDocument.Parse(input);
        }
    }
}

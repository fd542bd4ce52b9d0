/*
 * Sends qbXML request strings to QuickBooks Desktop through the QBXMLRP2 request processor and
 * parses the replies. The static rp and ticket fields hold one shared connection and session.
 * ConnectToQuickBooks opens them, request calls use them, and DisconnectFromQuickBooks ends them.
 * ProcessQBXmlRequest wraps that whole cycle around one request, while
 * ProcessQBXmlRequestUnManaged uses whatever session is already open. ParseResponseXml turns a
 * reply into a QbXmlResponse.
 */
using BodyshopPartner.Models;
using BodyshopPartner.Properties;
using BodyshopPartner.Utils.Growls;
using Interop.QBXMLRP2;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml.Linq;
using ToastNotifications;
using ToastNotifications.Messages;

namespace BodyshopPartner.Utils
{
    public static class QuickBooksInterop
    {
        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Session ticket from BeginSession; a non-null value is the guard DisconnectFromQuickBooks
        /// checks before ending anything.
        /// </summary>
        private static string ticket;
        private static RequestProcessor2 rp;
        private static string maxVersion;
        private static QBFileMode mode = QBFileMode.qbFileOpenDoNotCare;
        private static string appID = "ImEXBSP";
        private static string appName = "BodyshopPartner";
        private static GrowlNotification Growler;

        public static void ConnectToQuickBooks()
        {
            // Checked before touching QuickBooks, so a blank or missing file path fails fast with
            // its own message and no toast is shown.
            if (string.IsNullOrWhiteSpace(Settings.Default.QuickBooksFilePath) || !File.Exists(Settings.Default.QuickBooksFilePath))
            {
                throw new Exception("The QuickBooks file specified does not exist.");
            }

            try
            {
                logger.Debug("Attempting to connect to QuickBooks...");

                // Toasts are marshalled to the UI thread with Dispatcher.Invoke, which waits until
                // the delegate has run.
                Application.Current.Dispatcher.Invoke(() => { Notifications.notifier.ShowInformation($"{Properties.Resources.Msg_QbConnection_Title + " " + Properties.Resources.Msg_QbConnection_Msg}"); });

                rp = new RequestProcessor2();
                rp.OpenConnection(appID, appName);
                ticket = rp.BeginSession(Settings.Default.QuickBooksFilePath, mode);
                string[] ver = rp.get_QBXMLVersionsForSession(ticket);
                // Keeps the last entry of the qbXML versions the session reports; an empty array
                // would throw here and land in the catch.
                maxVersion = ver[ver.Length - 1];

                logger.Debug("Connected to QuickBooks. Ticket: " + ticket.ToString());

                Application.Current.Dispatcher.Invoke(() => { Notifications.notifier.ShowInformation($"{Properties.Resources.Msg_QbConnected_Title + " " + Properties.Resources.Msg_QbConnected_Msg}"); });
            }
            catch (Exception e)
            {
                logger.Error(e);

                // Only the unregistered COM class error is rethrown, with a message about
                // QuickBooks not being installed; any other failure is only logged and the method
                // returns normally.
                if (e.Message.Contains(@"80040154 Class not registered"))
                {
                    logger.Error("QuickBooks Request Processor not registered. Is QuickBooks installed on this computer?");
                    throw new Exception("QuickBooks Request Processor not registered. Is QuickBooks installed on this computer?");
                }
            }
        }

        public static void DisconnectFromQuickBooks()
        {
            if (ticket != null)
            {
                try
                {
                    rp.EndSession(ticket);
                    // The ticket is cleared as soon as the session ends, so even if
                    // CloseConnection then fails, later calls skip the teardown.
                    ticket = null;

                    rp.CloseConnection();

                    // Update UI to show we're disconnected from QB
                    Application.Current.Dispatcher.Invoke(() => { Notifications.notifier.ShowSuccess($"{Properties.Resources.Msg_QbDisconnection_Title + " " + Properties.Resources.Msg_QbDisconnection_Msg}"); });

                    logger.Debug("Disconnected from QuickBooks successfully.");
                }
                catch (Exception e)
                {
                    logger.Error(e);
                }
            }
        }

        /**
         * Handles QBXMLRP Request Processing for us.
         */
        public static string ProcessQBXmlRequest(String request)
        {
            try
            {
                // Connect to QB, then process the request, close the ticket and disconnect from QB
                // This is somewhat slow, but is ideal for infrequent checking to ensure that we don't leave the QB session open unnecessarily
                ConnectToQuickBooks();
                string response = rp.ProcessRequest(ticket, request);
                DisconnectFromQuickBooks();
                return response;
            }
            catch (Exception e)
            {
                logger.Error(e.Message);
                // Disconnecting in the catch as well keeps a failed request from leaving the
                // session open; it does nothing if no ticket was obtained.
                DisconnectFromQuickBooks();

                return null;
            }
        }

        /**
         * Used for repeated requests by the QuickBooks monitoring class. Does not disconnect after complete.
         */
        public static string ProcessQBXmlRequestUnManaged(String request)
        {
            try
            {
                // Needs ConnectToQuickBooks to have run first, because rp and ticket come from it;
                // failures are logged and turned into null.
                return rp.ProcessRequest(ticket, request);
            }
            catch (Exception e)
            {
                logger.Error(e.Message);

                return null;
            }
        }

        public static QbXmlResponse ParseResponseXml(XDocument response)
        {
            // The first element under QBXMLMsgsRs is taken as the response, so <FooRs
            // statusCode="0" ...> gives ResponseType "FooRs". All three status attributes must
            // exist, or reading their Value throws.
            XElement responseType = response.Root.Descendants("QBXMLMsgsRs").Descendants().FirstOrDefault();
            XAttribute statusCode = responseType.Attribute("statusCode");
            XAttribute statusSeverity = responseType.Attribute("statusSeverity");
            XAttribute statusMessage = responseType.Attribute("statusMessage");

            return new QbXmlResponse
            {
                StatusCode = Regex.Unescape(statusCode.Value),
                StatusMessage = Regex.Unescape(statusMessage.Value),
                StatusSeverity = Regex.Unescape(statusSeverity.Value),
                ResponseType = Regex.Unescape(responseType.Name.LocalName),
                Response = response
            };
        }

        public static void SetGrowler(GrowlNotification g)
        {
            Growler = g;
        }
    }
}

// Stand-in for Interop.QBXMLRP2, the request processor of QuickBooks Desktop (the host program, not to be had here):
// answers each request of a qbXML message set with its response, status OK.
using System;
using System.Linq;
using System.Xml.Linq;

namespace Interop.QBXMLRP2
{
    public enum QBFileMode
    {
        qbFileOpenDoNotCare
    }

    public class RequestProcessor2
    {
        public void OpenConnection(string appID, string appName)
        {
        }

        public string BeginSession(string companyFile, QBFileMode mode)
        {
            return Guid.NewGuid().ToString();
        }

        public string[] get_QBXMLVersionsForSession(string ticket)
        {
            return new[] { "13.0" };
        }

        public string ProcessRequest(string ticket, string request)
        {
            var responses = XDocument.Parse(request).Descendants("QBXMLMsgsRq").Elements()
                .Where(e => e.Name.LocalName.EndsWith("Rq"))
                .Select(e => new XElement(e.Name.LocalName.Substring(0, e.Name.LocalName.Length - 2) + "Rs",
                    e.Attribute("requestID"),
                    new XAttribute("statusCode", "0"),
                    new XAttribute("statusSeverity", "Info"),
                    new XAttribute("statusMessage", "Status OK")));
            return new XDocument(new XElement("QBXML", new XElement("QBXMLMsgsRs", responses))).ToString();
        }

        public void EndSession(string ticket)
        {
        }

        public void CloseConnection()
        {
        }
    }
}

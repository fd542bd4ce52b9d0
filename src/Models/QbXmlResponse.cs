/*
 * Holds the status fields and parsed XML of one qbXML response; ToString joins them, so type
 * "XRs", severity "Info", code "0" and message "Status OK" give "XRs: Info 0 - Status OK".
 */
using System.Xml.Linq;

namespace BodyshopPartner.Models
{
    public class QbXmlResponse
    {
        public string StatusCode { get; set; }

        public string StatusMessage { get; set; }

        public string StatusSeverity { get; set; }

        public string ResponseType { get; set; }

        public XDocument Response { get; set; }

        public override string ToString()
        {
            return $"{ResponseType}: {StatusSeverity} {StatusCode} - {StatusMessage}";
        }
    }
}

/*
 * Carries an id, a qbXML request string and an OkStatusCodes list that starts empty rather than
 * null.
 */
using System.Collections.Generic;

namespace BodyshopPartner.Models
{
    public class QbRequestItem
    {
        public string Id { get; set; }

        public string QbXML { get; set; }

        public List<string> OkStatusCodes { get; set; } = new List<string>();
    }
}

/*
 * Holds an identifier, a success flag and an error message for one result.
 */
namespace BodyshopPartner.Models
{
    public class QbResponseItem
    {
        public string Id { get; set; }

        public bool Success { get; set; }

        public string ErrorMessage { get; set; }
    }
}

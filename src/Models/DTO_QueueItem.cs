/*
 * Pairs a file path with a dynamically typed job object for queueing.
 */
namespace BodyshopPartner.Models
{
    public class DTO_QueueItem
    {
        public string FilePath { get; set; }

        public dynamic Job { get; set; }
    }
}

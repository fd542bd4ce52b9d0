/*
 * Declares an empty class with no members, state or behavior.
 */
namespace BodyshopPartner.Utils.Growls
{
    public class GrowlNotification
    {
    }
}

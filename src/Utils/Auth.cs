/*
 * Signs in to Firebase with email and password and keeps the resulting link in a shared static
 * field; it then looks up the user's active shop, so a failed lookup also fails the login. Refresh
 * replaces the stored link with a fresh one.
 */
using BodyshopPartner.Properties;
using BodyshopPartner.Utils.Queries;
using Firebase.Auth;
using System.Threading.Tasks;

namespace BodyshopPartner.Utils
{
    public static class Auth
    {
        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        public static FirebaseAuthLink authlink;

        public static async Task Login(string email, string password)
        {
            logger.Debug("Signing in as {0}", email);
            var provider = new FirebaseAuthProvider(new FirebaseConfig(Settings.Default.FirebaseApiKey));
            authlink = await provider.SignInWithEmailAndPasswordAsync(email, password);
            await BodyshopQueries.GetActiveShop(email);
        }

        public static async Task Refresh()
        {
            logger.Debug("Refreshing the sign-in token.");
            // Requires a prior successful Login; until then authlink is null and this throws
            // NullReferenceException.
            authlink = await authlink.GetFreshAuthAsync();
        }
    }
}

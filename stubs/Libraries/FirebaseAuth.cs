// Stand-in for the FirebaseAuthentication.net package (a sign-in service, not served here): signs in
// locally with opaque random tokens; nothing goes over the network.
using System;
using System.Threading.Tasks;

namespace Firebase.Auth
{
    public class FirebaseConfig
    {
        public FirebaseConfig(string apiKey)
        {
        }
    }

    public class User
    {
        public string Email { get; set; }
    }

    public class FirebaseAuth
    {
        public string FirebaseToken { get; set; }

        public User User { get; set; }
    }

    public class FirebaseAuthLink : FirebaseAuth
    {
        public Task<FirebaseAuthLink> GetFreshAuthAsync()
        {
            return Task.FromResult(new FirebaseAuthLink { User = User, FirebaseToken = Guid.NewGuid().ToString("N") });
        }
    }

    public class FirebaseAuthException : Exception
    {
        public FirebaseAuthException(string message) : base(message)
        {
        }
    }

    public class FirebaseAuthProvider
    {
        public FirebaseAuthProvider(FirebaseConfig config)
        {
        }

        public Task<FirebaseAuthLink> SignInWithEmailAndPasswordAsync(string email, string password)
        {
            // Any non-empty email and password sign in here, whereas the real provider checks them
            // against the Firebase account and fails on a wrong password.
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
            {
                throw new FirebaseAuthException("INVALID_LOGIN_CREDENTIALS");
            }

            return new FirebaseAuthLink { User = new User { Email = email } }.GetFreshAuthAsync();
        }
    }
}

/*
 * Saves the login name and password to the user settings and turns a SecureString back into an
 * ordinary string.
 */
using BodyshopPartner.Properties;
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows;

namespace BodyshopPartner.Utils
{
    public static class LoginHelpers
    {
        public static void SaveLoginSettings(string Username, SecureString Password)
        {
            Settings.Default.Username = Username;
            Settings.Default.Password = Password;
            Settings.Default.Save();
        }

        public static string DecodePassword(SecureString s)
        {
            IntPtr bstr = Marshal.SecureStringToBSTR(s);
            string str = Marshal.PtrToStringBSTR(bstr);

            // The unmanaged BSTR copy is zeroed before it is freed; only the returned managed
            // string keeps the text.
            Marshal.ZeroFreeBSTR(bstr);

            return str;
        }
    }
}

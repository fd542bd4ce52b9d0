/*
 * Defines user-scoped settings that ApplicationSettingsBase persists, reached through one shared
 * Default instance. The string settings read and write the settings store by property name and
 * fall back to their DefaultSettingValue when nothing is saved. Password is not stored itself: it
 * wraps ProtectedPassword. Setting it encrypts with Windows DPAPI for the current user, and
 * reading it decrypts into a SecureString. Changes persist only when Save is called, which Main
 * does on close and before updating.
 */
using BodyshopPartner.Utils;
using System;
using System.Configuration;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace BodyshopPartner.Properties
{
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so settings access from several threads is serialized.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("http://127.0.0.1:4000/v1/graphql")]
        public string GraphQlEndpoint
        {
            get => (string)this[nameof(GraphQlEndpoint)];
            set => this[nameof(GraphQlEndpoint)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string FirebaseApiKey
        {
            get => (string)this[nameof(FirebaseApiKey)];
            set => this[nameof(FirebaseApiKey)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string CiecaFolder
        {
            get => (string)this[nameof(CiecaFolder)];
            set => this[nameof(CiecaFolder)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string QuickBooksFilePath
        {
            get => (string)this[nameof(QuickBooksFilePath)];
            set => this[nameof(QuickBooksFilePath)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Username
        {
            get => (string)this[nameof(Username)];
            set => this[nameof(Username)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ProtectedPassword
        {
            get => (string)this[nameof(ProtectedPassword)];
            set => this[nameof(ProtectedPassword)] = value;
        }

        public SecureString Password
        {
            get
            {
                var password = new SecureString();
                // Reverses the setter: it decodes the Base64, unprotects with DPAPI for the
                // current user and decodes the UTF-8, then copies each char into a new
                // SecureString. Data protected under another Windows user cannot be unprotected
                // here and throws.
                foreach (var c in Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(ProtectedPassword), null, DataProtectionScope.CurrentUser)))
                {
                    password.AppendChar(c);
                }
                return password;
            }
            // Turns the SecureString into plain text through LoginHelpers.DecodePassword, then
            // UTF-8 encodes it, protects it for the current user and Base64 encodes it so the
            // result fits in a string setting.
            set => ProtectedPassword = Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(LoginHelpers.DecodePassword(value)), null, DataProtectionScope.CurrentUser));
        }
    }
}

using System;
using System.Security.Cryptography;
using System.Text;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.Extensions
{
    /// <summary>
    /// Protects and opens the sign-in tokens stored for Slack and Microsoft 365 users. The work is
    /// done by Windows' data protection (DPAPI, ProtectedData) for the current user; the key given
    /// is mixed in as extra entropy. A stored value is Base64 text of the protected bytes.
    /// </summary>
    public class EncryptionService
    {
        private readonly byte[] _entropy;
        private readonly MigrationConfigPackage _migrationConfig;

        public EncryptionService(string key, MigrationConfigPackage migrationConfig)
        {
            _entropy = string.IsNullOrEmpty(key) ? null : Encoding.UTF8.GetBytes(key);
            _migrationConfig = migrationConfig;
        }

        /// <summary>The value protected for the current user, as Base64 text; null or empty stays as it is.</summary>
        public string Encrypt(string plainText)
        {
            if (string.IsNullOrEmpty(plainText))
                return plainText;
            byte[] protectedBytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(plainText), _entropy, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(protectedBytes);
        }

        /// <summary>
        /// The plain value of what Encrypt made. Null or empty stays as it is; a value that cannot be
        /// opened (not Base64, protected by another user or key) is logged and gives null, so a bad
        /// stored token reads as no token.
        /// </summary>
        public string Decrypt(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText))
                return cipherText;
            try
            {
                byte[] plainBytes = ProtectedData.Unprotect(Convert.FromBase64String(cipherText), _entropy, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(plainBytes);
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
            {
                _migrationConfig?.Logger?.LogException(ex);
                return null;
            }
        }

        /// <summary>Opens a stored Microsoft 365 user's access and refresh tokens in place.</summary>
        public void DecryptTokenObject(M365DBUser user)
        {
            if (user == null)
                return;
            user.AccessToken = Decrypt(user.AccessToken);
            user.RefreshToken = Decrypt(user.RefreshToken);
        }
    }
}

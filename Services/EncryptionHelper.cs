using System;
using System.Security.Cryptography;
using System.Text;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services
{
    /// <summary>
    /// Protects the values scheduled jobs store (the user a governance job runs as) for the current
    /// Windows user, as EncryptionService does for stored tokens.
    /// </summary>
    public static class EncryptionHelper
    {
        private static readonly byte[] Entropy = Encoding.UTF8.GetBytes(SKConstant.EncryptionKey);

        public static string Encrypt(string plainText)
        {
            if (string.IsNullOrEmpty(plainText))
                return plainText;
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(plainText), Entropy, DataProtectionScope.CurrentUser));
        }

        /// <summary>The plain value; a value that was never protected (an older job's) is returned as it is.</summary>
        public static string Decrypt(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText))
                return cipherText;
            try
            {
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(cipherText), Entropy, DataProtectionScope.CurrentUser));
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
            {
                return cipherText;
            }
        }
    }
}

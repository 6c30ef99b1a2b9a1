using System;
using System.Security.Cryptography;
using System.Text;
using TORLEVO.Enterprise;

namespace DiscoveryTool
{
    /// <summary>
    /// Encrypts the saved password for the current user (DPAPI, CurrentUser scope; Mono keeps
    /// the user's key under ~/.config/.mono/keypairs), so another user cannot read it back.
    /// </summary>
    public static class EncryptionHelper
    {
        public static string Encrypt(string plainText)
        {
            byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(plainText), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// Gives back what Encrypt was given; text that was not encrypted by this user gives an
        /// empty string.
        /// </summary>
        public static string Decrypt(string encryptedText)
        {
            try
            {
                byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(encryptedText), null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(data);
            }
            catch (Exception e)
            {
                Dbg.ReportException(e, "Decrypt");
                if (Dbg.ContainsThreadAbortException(e)) { throw; }
            }
            return string.Empty;
        }
    }
}

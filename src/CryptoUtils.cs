/*
 * Encrypts strings with Windows DPAPI under the current user's scope and returns Base64 text;
 * decrypting reverses the steps, so only the same Windows user can read a stored value.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace KeyShield
{
    /// <summary>
    /// Windows DPAPI(CurrentUser)で文字列を暗号化/復号する。
    /// </summary>
    public static class CryptoUtils
    {
        public static string EncryptString(string plainText)
        {
            byte[] data = Encoding.UTF8.GetBytes(plainText);
            byte[] encrypted = ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(encrypted);
        }

        public static string DecryptString(string encryptedBase64)
        {
            // Invalid Base64, or data protected by another user, throws to the caller.
            byte[] encrypted = Convert.FromBase64String(encryptedBase64);
            byte[] data = ProtectedData.Unprotect(encrypted, null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(data);
        }
    }
}

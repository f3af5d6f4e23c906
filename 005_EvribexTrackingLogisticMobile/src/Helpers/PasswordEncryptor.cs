using System;
using System.Security.Cryptography;
using System.Text;

namespace Evribex.Tracking.Logistic.Mobile.Helpers
{
    /// <summary>
    /// Turns the settings password into the form the settings file keeps (a one-way SHA-256 hash, hex); a typed
    /// password is checked by comparing its hash.
    /// </summary>
    public static class PasswordEncryptor
    {
        public static string Encrypt(string password)
        {
            using var sha = SHA256.Create();
            return Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(password ?? string.Empty)));
        }
    }
}

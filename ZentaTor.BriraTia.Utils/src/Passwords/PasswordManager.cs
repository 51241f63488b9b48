/*
 * Singleton that protects a string's UTF-8 bytes with Windows DPAPI at machine scope and returns
 * them as Base64. Decrypt reverses this. No extra entropy is passed, so any account on the same
 * computer can unprotect the data, and no other computer can.
 */
using System;
using System.Text;
using System.Security.Cryptography;


namespace ZentaTor.BriraTia.Utils.Passwords
{
    public sealed class PasswordManager
    {
        PasswordManager() { }
        static readonly PasswordManager _instance = new PasswordManager();
        public static PasswordManager Instance
        {
            get
            {
                return _instance;
            }
        }

        public string Encrypt(string input)
        {
            // UTF-8 encoding keeps non-ASCII characters and gives the same bytes as ASCII for
            // ASCII-only passwords.
            byte[] cleartext = new System.Text.UTF8Encoding().GetBytes(input);
            
            byte[] encrypted = ProtectedData.Protect(cleartext, null, DataProtectionScope.LocalMachine);

            return Convert.ToBase64String(encrypted);
        }

        public string Decrypt(string input)
        {

            // Input that is not Base64 throws FormatException here, before any unprotect attempt.
            byte[] encrypted = Convert.FromBase64String(input);

            byte[] cleartext = ProtectedData.Unprotect(encrypted, null, DataProtectionScope.LocalMachine);

            return new System.Text.UTF8Encoding().GetString(cleartext);
        }
    }
}

/*
 * Provides helpers for copying byte ranges, checking administrator rights and UAC elevation,
 * formatting the OS as a product token, and building a WS-Security UsernameToken element.
 * SecurityToken builds its element inside a new XmlDocument and returns it as an object, so
 * callers cast it to XmlElement and import it into their own document. UacHelper.IsProcessElevated
 * uses IsRunningAsAdministrator off Windows NT and otherwise reads the process token through
 * advapi32.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Xml;

namespace TORLEVO.Enterprise
{
    public static partial class Utilities
    {
        /// <summary>A copy of <paramref name="length"/> bytes of <paramref name="source"/> from <paramref name="offset"/>.</summary>
        public static byte[] Slice(byte[] source, int offset, int length)
        {
            // A negative length fails here, before the copy. BlockCopy throws when offset plus
            // length runs past source, and length zero gives an empty array; for example
            // Slice({1,2,3,4}, 1, 2) gives {2,3}.
            byte[] slice = new byte[length];
            Buffer.BlockCopy(source, offset, slice, 0, length);
            return slice;
        }

        /// <summary>True when the process runs in the Administrators role (root under Mono).</summary>
        public static bool IsRunningAsAdministrator
        {
            get
            {
                // The identity is disposed as soon as the role check returns, so the principal
                // never outlives this block.
                using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                {
                    return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
                }
            }
        }

        /// <summary>The operating system as a UPnP product token, e.g. "Windows/10.0".</summary>
        public static string OSNameAndVersion
        {
            get
            {
                OperatingSystem os = Environment.OSVersion;
                // Only Win32NT is renamed; other platforms keep their enum name. A version of
                // 10.0.19045 yields "Windows/10.0", because build and revision are dropped.
                string name = (PlatformID.Win32NT == os.Platform) ? "Windows" : os.Platform.ToString();
                return string.Format(CultureInfo.InvariantCulture, "{0}/{1}.{2}", name, os.Version.Major, os.Version.Minor);
            }
        }

        #region WS-Security

        private const string WsseNamespace = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        private const string WsuNamespace = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
        private const string TokenProfile = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0";

        /// <summary>
        /// The UsernameToken element of a WS-Security header (UsernameToken profile 1.0): with
        /// <paramref name="hashed"/> the password goes as PasswordDigest = Base64(SHA-1(nonce +
        /// created + password)) with its Nonce and Created, otherwise as PasswordText.
        /// </summary>
        public static object SecurityToken(string username, string password, bool hashed)
        {
            var document = new XmlDocument();
            XmlElement token = document.CreateElement("wsse", "UsernameToken", WsseNamespace);
            // A null username becomes an empty Username element rather than an exception.
            token.AppendChild(document.CreateElement("wsse", "Username", WsseNamespace)).InnerText = username ?? string.Empty;
            // Children appear in append order: Username, Password, then Nonce and Created in the
            // digest case.
            XmlElement passwordElement = (XmlElement)token.AppendChild(document.CreateElement("wsse", "Password", WsseNamespace));
            if (!hashed)
            {
                passwordElement.SetAttribute("Type", TokenProfile + "#PasswordText");
                passwordElement.InnerText = password ?? string.Empty;
                return token;
            }

            // Each call draws 16 fresh random bytes, so two tokens for the same password carry
            // different digests.
            byte[] nonce = new byte[16];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(nonce);
            }
            // This one string feeds both the digest and the Created element; the two must match
            // exactly or a receiver that recomputes the digest gets a different value.
            string created = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
            byte[] createdAndPassword = Encoding.UTF8.GetBytes(created + (password ?? string.Empty));
            // The digest input is the raw nonce bytes, not their Base64 form, followed by the
            // UTF-8 bytes of created and password. A 6-character ASCII password gives 16 + 24 + 6
            // = 46 bytes.
            byte[] digestInput = new byte[nonce.Length + createdAndPassword.Length];
            Buffer.BlockCopy(nonce, 0, digestInput, 0, nonce.Length);
            Buffer.BlockCopy(createdAndPassword, 0, digestInput, nonce.Length, createdAndPassword.Length);
            using (var sha1 = SHA1.Create())
            {
                // SHA-1 yields 20 bytes, which Base64 encodes as 28 characters.
                passwordElement.InnerText = Convert.ToBase64String(sha1.ComputeHash(digestInput));
            }
            passwordElement.SetAttribute("Type", TokenProfile + "#PasswordDigest");

            XmlElement nonceElement = (XmlElement)token.AppendChild(document.CreateElement("wsse", "Nonce", WsseNamespace));
            nonceElement.SetAttribute("EncodingType", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary");
            nonceElement.InnerText = Convert.ToBase64String(nonce);
            token.AppendChild(document.CreateElement("wsu", "Created", WsuNamespace)).InnerText = created;
            return token;
        }

        #endregion

        /// <summary>UAC: whether this process runs with an elevated token.</summary>
        public static class UacHelper
        {
            /// <summary>
            /// Only query access is requested, because the token is read and never changed.
            /// </summary>
            private const uint TOKEN_QUERY = 0x0008;
            /// <summary>
            /// With this information class, GetTokenInformation writes a single int into the out
            /// parameter.
            /// </summary>
            private const int TokenElevation = 20;

            /// <summary>
            /// SetLastError lets Marshal.GetLastWin32Error return the failure code for the
            /// Win32Exception.
            /// </summary>
            [DllImport("advapi32.dll", SetLastError = true)]
            private static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

            [DllImport("advapi32.dll", SetLastError = true)]
            private static extern bool GetTokenInformation(IntPtr tokenHandle, int tokenInformationClass, out int tokenInformation, int tokenInformationLength, out int returnLength);

            /// <summary>
            /// GetCurrentProcess returns a pseudo handle that is never closed; only the opened
            /// token is.
            /// </summary>
            [DllImport("kernel32.dll")]
            private static extern IntPtr GetCurrentProcess();

            [DllImport("kernel32.dll", SetLastError = true)]
            private static extern bool CloseHandle(IntPtr handle);

            public static bool IsProcessElevated
            {
                get
                {
                    // Mono on Linux has no advapi32: there an elevated process is one running as root.
                    if (PlatformID.Win32NT != Environment.OSVersion.Platform)
                        return IsRunningAsAdministrator;

                    IntPtr token;
                    if (!OpenProcessToken(GetCurrentProcess(), TOKEN_QUERY, out token))
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    try
                    {
                        int elevated, length;
                        // The buffer is one int of sizeof(int) bytes, and any nonzero value means
                        // the token is elevated.
                        if (!GetTokenInformation(token, TokenElevation, out elevated, sizeof(int), out length))
                            throw new Win32Exception(Marshal.GetLastWin32Error());
                        return 0 != elevated;
                    }
                    finally
                    {
                        // The finally block closes the token even when GetTokenInformation fails
                        // and throws.
                        CloseHandle(token);
                    }
                }
            }
        }
    }
}

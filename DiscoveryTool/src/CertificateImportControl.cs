/*
 * Runs the same fetch-and-trust sequence as CertificateImport.ImportCertificate but returns
 * nothing and swallows every exception. A caller cannot tell whether the certificate was received
 * or stored. Its validator accepts every certificate.
 */
using System;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;


namespace DiscoveryTool
{
    class CertificateImportControl
    {

        /// <summary>
        /// Certificate Import Action
        /// </summary>
        public static void ImportCertificate(string ipAddress, string userName, string password)
        {
            try
            {
                X509Certificate2 certificate = null;
                Uri uri = new Uri("https://" + ipAddress);
                ServicePointManager.FindServicePoint(uri);
                HttpWebRequest request = WebRequest.Create(uri) as HttpWebRequest;
                string encoded = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(userName + ":" + password));
                request.Method = "GET";
                request.Headers.Add(HttpRequestHeader.Authorization, "Basic " + encoded);

                // Disposing at once is enough, because the call only has to complete the handshake
                // that fills ServicePoint.Certificate. An HTTP error status throws here and skips
                // the store step.
                using (request.GetResponse()) { }
                try
                {
                    if (request.ServicePoint.Certificate != null)
                    {
                        certificate = new X509Certificate2(request.ServicePoint.Certificate);
                        X509Certificate2 editCertificate = new X509Certificate2(certificate);
                        X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
                        store.Open(OpenFlags.ReadWrite);
                        store.Add(certificate);
                        store.Close();
                    }
                }
                catch (Exception ex){}
            }
            catch (Exception ex){}
        }

        /// <summary>
        /// Certificate validation
        /// </summary>
        public static bool ValidateCertificateBypass(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors errors)
        {
            // Returns true for any input, including expired, mismatched or unavailable
            // certificates, so a handshake using this callback never fails on validation.
            return true;
        }
    }
}

/*
 * Fetches a device's TLS certificate over HTTPS, adds it to the trusted roots, and judges server
 * certificates during the TLS handshake. ImportCertificate sends an authenticated GET so that the
 * handshake stores the server certificate on the request's ServicePoint. It then copies that
 * certificate into the current user's Root store and returns whether every step succeeded.
 * ValidateCertificateBypass has the RemoteCertificateValidationCallback signature. It returns
 * whether to accept a certificate and records the reason as a numeric code in the static
 * errorMessage field, which keeps that value until the next call overwrites it.
 */
using System;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

using System.Diagnostics;

namespace DiscoveryTool
{
    public class CertificateImport
    {
/// <summary>
/// Shared by all callers and threads, and written only by ValidateCertificateBypass. The codes it
/// sets are 0 expired, 1 name mismatch only, 2 no policy errors, 3 self-signed with untrusted root,
/// 4 no certificate, and 6 to 27 for specific chain statuses.
/// </summary>
public static int errorMessage;


        /// <summary>
        /// Certificate Import Action
        /// </summary>
        public static bool ImportCertificate(string fqdnName, string userName, string password)
        {
            // Starts false and ends true only after the certificate is added to the store; either
            // catch resets it to false.
            bool IsCertificatePresent = false;
            try
            {
                X509Certificate2 certificate = null;
                Uri uri = new Uri("https://" + fqdnName);
                // Looks up or creates the ServicePoint for this URI; the certificate is later read
                // from request.ServicePoint once the connection has been made.
                ServicePointManager.FindServicePoint(uri);
                HttpWebRequest request = WebRequest.Create(uri) as HttpWebRequest;
                // The Basic credential is the Base64 of "user:password" in ASCII, so any non-ASCII
                // character in either value is encoded as '?'.
                string encoded = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(userName + ":" + password));
                request.Method = "GET";
                request.Headers.Add(HttpRequestHeader.Authorization, "Basic " + encoded);

                // The response is disposed at once because only the side effect matters: the TLS
                // handshake fills ServicePoint.Certificate. A failed handshake or an HTTP error
                // status such as 401 makes GetResponse throw, so the outer catch returns false.
                using (request.GetResponse()) { }
                try
                {
                    if (request.ServicePoint.Certificate != null)
                    {
                        IsCertificatePresent = true;
                        certificate = new X509Certificate2(request.ServicePoint.Certificate);
                        X509Certificate2 editCertificate = new X509Certificate2(certificate);
                        // Adding to the current user's Root store can make Windows ask the user to
                        // confirm, and a refusal throws into the inner catch.
                        X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
                        store.Open(OpenFlags.ReadWrite);
                        store.Add(certificate);
                        store.Close();
                    }
                }
                catch (Exception ex)
                {
                    // A certificate was received but could not be stored, so the method still
                    // reports failure.
                    IsCertificatePresent = false;
                    Trace.WriteLine("failed to Store the Cert in given store Location");
                }

            }
            catch (Exception ex)
            {
                IsCertificatePresent = false;
                Trace.WriteLine("did not receive a certificate from the camera");
            }
            return IsCertificatePresent;
        }

        /// <summary>
        /// Certificate validation
        /// </summary>
        public static bool ValidateCertificateBypass(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            //for checking whether a certificate is expired or not is done by comparing GetExpirationDateString 
            //of a certificate with the DateTime class(current UTC time), if GetExpirationDateString is 
            //smaller than system time then the certificate is expired (error - 0 indicates certificate is expired)
            DateTime ExpDate = Convert.ToDateTime(cert.GetExpirationDateString());
            // Both dates go through ToString and TryParse with the current culture, which drops
            // fractions of a second; if a parse fails, the value stays DateTime.MinValue.
            DateTime todayDate = DateTime.UtcNow;
            DateTime ExpireDate;
            DateTime.TryParse(ExpDate.ToString(), out ExpireDate);
            DateTime TodayDate;
            DateTime.TryParse(todayDate.ToString(), out TodayDate);
            // Expiry is checked before the policy errors, so an expired certificate returns false
            // with code 0 even when sslPolicyErrors is None.
            if (ExpireDate <= TodayDate)
            {
                errorMessage = 0;
                return false;
            }

            // The only path that sets code 2, for a fully valid certificate.
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                errorMessage = 2;
                return true;
            }
            // This is an exact comparison, so a name mismatch alone is accepted with code 1. For
            // example, mismatch combined with chain errors is not equal to
            // RemoteCertificateNameMismatch and falls through to the chain check below.
            if (sslPolicyErrors == SslPolicyErrors.RemoteCertificateNameMismatch)
            {
                errorMessage = 1;
                return true;
            }
            // A flags test, so any value that includes chain errors, with or without a name
            // mismatch, is judged by the chain statuses.
            if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) != 0)
            {
                if (chain != null && chain.ChainStatus != null)
                {
                    foreach (X509ChainStatus status in chain.ChainStatus)
                    {
                        // A certificate whose subject equals its issuer is treated as self-signed,
                        // and only its UntrustedRoot status is skipped; other statuses on the same
                        // chain are still checked.
                        if ((cert.Subject == cert.Issuer) && (status.Status == X509ChainStatusFlags.UntrustedRoot))
                        {
                            errorMessage = 3;
                            // Self-signed certificates with an untrusted root are valid. 
                            continue;
                        }
                        else
                        {
                            // Each test below compares for equality, so a status must match one
                            // flag exactly to set its code. Otherwise errorMessage keeps its
                            // earlier value while the method still returns false.
                            if (status.Status != X509ChainStatusFlags.NoError)
                            {
                                if (status.Status == X509ChainStatusFlags.NotTimeValid)
                                {
                                    errorMessage = 6;
                                }
                                if (status.Status == X509ChainStatusFlags.NotTimeNested)
                                {
                                    errorMessage = 7;
                                }
                                if (status.Status == X509ChainStatusFlags.Revoked)
                                {
                                    errorMessage = 8;
                                }
                                if (status.Status == X509ChainStatusFlags.NotSignatureValid)
                                {
                                    errorMessage = 9;
                                }
                                if (status.Status == X509ChainStatusFlags.NotValidForUsage)
                                {
                                    errorMessage = 10;
                                }
                                if (status.Status == X509ChainStatusFlags.UntrustedRoot)
                                {
                                    errorMessage = 11;
                                }
                                if (status.Status == X509ChainStatusFlags.RevocationStatusUnknown)
                                {
                                    errorMessage = 12;
                                }
                                if (status.Status == X509ChainStatusFlags.Cyclic)
                                {
                                    errorMessage = 13;
                                }
                                if (status.Status == X509ChainStatusFlags.InvalidExtension)
                                {
                                    errorMessage = 14;
                                }
                                if (status.Status == X509ChainStatusFlags.InvalidPolicyConstraints)
                                {
                                    errorMessage = 15;
                                }
                                if (status.Status == X509ChainStatusFlags.InvalidBasicConstraints)
                                {
                                    errorMessage = 16;
                                }
                                if (status.Status == X509ChainStatusFlags.InvalidNameConstraints)
                                {
                                    errorMessage = 17;
                                }
                                if (status.Status == X509ChainStatusFlags.HasNotSupportedNameConstraint)
                                {
                                    errorMessage = 18;
                                }
                                if (status.Status == X509ChainStatusFlags.HasNotDefinedNameConstraint)
                                {
                                    errorMessage = 19;
                                }
                                if (status.Status == X509ChainStatusFlags.HasNotPermittedNameConstraint)
                                {
                                    errorMessage = 20;
                                }
                                if (status.Status == X509ChainStatusFlags.HasExcludedNameConstraint)
                                {
                                    errorMessage = 21;
                                }
                                if (status.Status == X509ChainStatusFlags.PartialChain)
                                {
                                    errorMessage = 22;
                                }
                                if (status.Status == X509ChainStatusFlags.CtlNotTimeValid)
                                {
                                    errorMessage = 23;
                                }
                                if (status.Status == X509ChainStatusFlags.CtlNotSignatureValid)
                                {
                                    errorMessage = 24;
                                }
                                if (status.Status == X509ChainStatusFlags.CtlNotValidForUsage)
                                {
                                    errorMessage = 25;
                                }
                                if (status.Status == X509ChainStatusFlags.OfflineRevocation)
                                {
                                    errorMessage = 26;
                                }
                                if (status.Status == X509ChainStatusFlags.NoIssuanceChainPolicy)
                                {
                                    errorMessage = 27;
                                }
                                // The first status other than NoError ends the loop, so later
                                // statuses cannot change the code.
                                return false;
                            }
                        }
                    }
                }
                // Reached when the chain or its status list is null, the list is empty, or every
                // status was NoError or a skipped self-signed root.
                return true;
            }
            //error - 4 indicates certificate is not available on the camera
            errorMessage = 4;
            // The only remaining case is a value without chain errors that is neither None nor an
            // exact name mismatch, which means RemoteCertificateNotAvailable is set.
            return false;
        }
    }
}

/*
 * Decides whether a downloaded package may be installed, running every check on a thread-pool
 * thread. There are three checks in order. The signing certificate's subject must match the
 * GARRETRA or the Microsoft pattern. WinTrust.IsTrusted must accept the file. The certificate
 * chain must build with online revocation checks. The first check that fails logs its reason
 * through Trace and makes the result false, and the later checks are skipped.
 */
using System;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using GARRETRA.EC.AutoUpdate.WinVerify;

namespace GARRETRA.EC.AutoUpdate
{
    internal static class PackageValidator
    {
        /// <summary>
        /// The quotes and the comma before Inc are optional, so both CN="GARRETRA Institute, Inc."
        /// and CN=GARRETRA Institute Inc. match.
        /// </summary>
        private const string GarretraCertificateInfoRegex =
            @"CN=""?GARRETRA Institute,? Inc\.""?,.*O=""?GARRETRA Institute,? Inc\.""?";
        /// <summary>
        /// The comma after each value is required, so O=Microsoft Corporation must be followed by
        /// further subject fields to match.
        /// </summary>
        private const string MicrosoftCertificateInfoRegex =
            @"CN=Microsoft Corporation,.*O=Microsoft Corporation,";

        internal static async Task<bool> ValidatePackage(string path)
        {
            return await Task.Run(() =>
            {
                // The certificate is read from the file's embedded signature, so an unsigned file
                // makes this throw, and the awaiting caller gets the exception instead of false.
                X509Certificate2 cert = new X509Certificate2(X509Certificate.CreateFromSignedFile(path));
                var garretraRegex = new Regex(GarretraCertificateInfoRegex);
                var microsoftRegex = new Regex(MicrosoftCertificateInfoRegex);

                // Neither pattern is anchored and .* allows any fields between CN and O, so a
                // match anywhere in the subject string is enough.
                bool garretraValidation = garretraRegex.IsMatch(cert.Subject);
                bool msValidation = microsoftRegex.IsMatch(cert.Subject);

                if (!garretraValidation && !msValidation)
                {
                    Trace.WriteLine("Certificate validation failed for: " + path);
                    Trace.WriteLine("    Issuer: " + cert.Issuer);
                    Trace.WriteLine("   Subject: " + cert.Subject);
                    return false;
                }

                Trace.WriteLine("Certificate validation passed for: " + path);

                // Verifies that the package contents were not modified since signed
                if (!WinTrust.IsTrusted(path))
                {
                    Trace.WriteLine("Digital signature is not intact. This file was modified after signing.");
                    return false;
                }

                // Validate certificate chain (ChainPolicy revocation checks)
                if (!ValidateCertificateChain(cert))
                {
                    return false;
                }

                Trace.WriteLine("Validation Successful!");
                return true;
            });
        }

        /// <summary>
        /// Checks trust and revocation of the signing certificate, which the earlier subject match
        /// alone does not prove.
        /// </summary>
        private static bool ValidateCertificateChain(X509Certificate2 theCertificate)
        {
            // Revocation is checked online for every certificate up to the root, allowing up to
            // one minute to fetch revocation data. NoFlag ignores no verification error.
            X509Chain chain = new X509Chain
            {
                ChainPolicy =
                {
                    RevocationFlag = X509RevocationFlag.EntireChain,
                    RevocationMode = X509RevocationMode.Online,
                    UrlRetrievalTimeout = new TimeSpan(0, 1, 0),
                    VerificationFlags = X509VerificationFlags.NoFlag
                }
            };

            // Build returns false on any chain problem, such as an untrusted root, an expired
            // certificate or revocation status that could not be fetched.
            bool valid = chain.Build(theCertificate);

            if (!valid)
            {
                Trace.WriteLine("Certificate failed validation. This either means the package was not signed by a trusted authority " +
                    "or the certificate was revoked." +
                    " Abort Install.");
            }

            return valid;
        }
    }
}

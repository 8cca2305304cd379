using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;

namespace GARRETRA.EC.AutoUpdate.Tests {
    /// <summary>
    /// Makes self-signed certificates with openssl and signs copies of the built AutoUpdate assembly
    /// with osslsigncode. WINTRUST_CAFILE points the wintrust stand-in at every certificate made; only
    /// the GARRETRA one is added to the trusted roots of Mono, which XDG_CONFIG_HOME keeps in Dir.
    /// </summary>
    static class Signing {
        internal const string Garretra = "/C=US/O=GARRETRA Institute, Inc./CN=GARRETRA Institute, Inc.";
        internal static readonly string Dir = Path.Combine(Path.GetTempPath(), "autoupdate-tests-" + Guid.NewGuid().ToString("N"));

        static Signing() {
            Directory.CreateDirectory(Dir);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Dir);
            Environment.SetEnvironmentVariable("WINTRUST_CAFILE", Path.Combine(Dir, "roots.pem"));
        }

        /// <summary>Returns a new copy of the AutoUpdate assembly signed by subject, or unsigned when subject is null.</summary>
        // Synchronized: tests run in parallel and share the certificates.
        [MethodImpl(MethodImplOptions.Synchronized)]
        internal static string SignedCopy(string subject, string fileName) {
            string unsigned = typeof(Update).Assembly.Location;
            string output = Path.Combine(Dir, fileName);
            if (subject == null) {
                File.Copy(unsigned, output);
                return output;
            }
            string cert = Path.Combine(Dir, Name(subject) + ".pem"), key = Path.Combine(Dir, Name(subject) + ".key");
            if (!File.Exists(cert)) {
                Run("openssl", $"req -x509 -newkey rsa:2048 -nodes -days 2 -keyout \"{key}\" -out \"{cert}\" -subj \"{subject}\"");
                File.AppendAllText(Path.Combine(Dir, "roots.pem"), File.ReadAllText(cert));
                if (subject == Garretra) {
                    using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser)) {
                        store.Open(OpenFlags.ReadWrite);
                        store.Add(new X509Certificate2(cert));
                    }
                }
            }
            Run("osslsigncode", $"sign -certs \"{cert}\" -key \"{key}\" -in \"{unsigned}\" -out \"{output}\"");
            return output;
        }

        static string Name(string subject) => subject.GetHashCode().ToString("x");

        static void Run(string fileName, string args) {
            var info = new ProcessStartInfo(fileName, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process process = Process.Start(info)) {
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0) {
                    throw new InvalidOperationException(fileName + " failed: " + output);
                }
            }
        }
    }
}

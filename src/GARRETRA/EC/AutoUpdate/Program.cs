/*
 * Reads the XML update list named by the first argument and installs its entries in ascending
 * sequence. Each entry is downloaded to the temp directory, checked by PackageValidator, then run,
 * and its exit code is collected. A failed download skips the entry, a failed check ends the run,
 * and the collected codes set the final message and exit code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace GARRETRA.EC.AutoUpdate {
    static class Program {

        /// <summary>
        /// Installs the updates of the list file given as the first argument, in ascending sequence:
        /// each is downloaded, validated and its installer run. A package that fails validation stops
        /// the update with exit code 1; otherwise the exit code is 0 when every installer returned 0.
        /// </summary>
        internal static async Task<int> Main(string[] args) {
            // The validator reports its reasons through Trace
            Trace.Listeners.Add(new ConsoleTraceListener());

            // Every element is parsed up front, so a malformed entry throws here before anything
            // is downloaded; OrderBy is stable, so equal sequence numbers keep document order.
            List<Update> updates = XDocument.Load(args[0]).Root.Elements()
                .Select(element => new Update(element, Path.GetTempPath()))
                .OrderBy(update => update.Sequence).ToList();
            if (updates.Count == 0) {
                Console.WriteLine(Strings.UpToDate);
                return 0;
            }

            var results = new List<MsiResult>();
            foreach (Update update in updates) {
                try {
                    using (var client = new WebClient()) {
                        client.DownloadFile(update.DownloadUri, update.FullPathToFile);
                    }
                } catch (WebException) {
                    // A skipped entry adds no result, so it does not affect the final exit code.
                    Console.WriteLine(Strings.ErrorUnableToDownload.Replace("%s", update.FileName));
                    continue;
                }

                bool valid;
                try {
                    valid = await PackageValidator.ValidatePackage(update.FullPathToFile);
                } catch (Exception e) {
                    Trace.WriteLine(e.Message);
                    valid = false;
                }
                // Returning here leaves later entries untried, and installers that already ran are
                // not undone.
                if (!valid) {
                    Console.WriteLine(Strings.UnhandledExceptionTitle);
                    Console.WriteLine(Strings.UnhandledException);
                    return 1;
                }

                using (Process process = Process.Start(new ProcessStartInfo(update.CommandFileName, update.CommandArgs) { UseShellExecute = false })) {
                    process.WaitForExit();
                    // Only MSI entries have a log; a nonzero exit code is recorded but does not
                    // stop the loop.
                    var result = new MsiResult {
                        ReturnCode = process.ExitCode,
                        LogLocation = update.CommandType == CommandType.MSI ? update.MsiLog : null
                    };
                    results.Add(result);
                    Console.WriteLine("{0}: return code {1}, log {2}", update.FileName, result.ReturnCode, result.LogLocation ?? "none");
                }
            }

            // All is true on an empty list, for instance when every download failed.
            bool allSucceeded = results.All(result => result.ReturnCode == 0);
            Console.WriteLine(allSucceeded ? Strings.InstallComplete : Strings.InstallCompleteWithErrors);
            return allSucceeded ? 0 : 1;
        }
    }
}

/*
 * Runs Main end to end on a one-entry list whose installer is itself a signed AutoUpdate copy.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace GARRETRA.EC.AutoUpdate.Tests {
    public class ProgramTests {
        [Fact]
        public async Task MainInstallsASignedExeUpdateAndReportsItsReturnCode() {
            // The installer is a signed AutoUpdate.exe that finds nothing to update and exits 0.
            string installer = Signing.SignedCopy(Signing.Garretra, "installer.exe");
            string emptyList = Path.Combine(Signing.Dir, "empty.xml"), list = Path.Combine(Signing.Dir, "list.xml");
            File.WriteAllText(emptyList, "<updates/>");
            // The file URI lets WebClient fetch the installer without a server, and EXE args pass
            // unchanged, so the installer runs Main on the empty list.
            File.WriteAllText(list, $"<updates><update sequence='1'><url>{new Uri(installer)}</url>" +
                $"<command><commandType>EXE</commandType><args>\"{emptyList}\"</args></command></update></updates>");

            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try {
                Assert.Equal(0, await Program.Main(new[] { list }));
            } finally {
                Console.SetOut(console);
            }
            Assert.Contains("installer.exe: return code 0", output.ToString());
            Assert.Contains(Strings.InstallComplete, output.ToString());
        }
    }
}

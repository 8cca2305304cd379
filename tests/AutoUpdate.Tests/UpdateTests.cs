/*
 * Checks how Update turns one list entry into a file name, download path and command line, and
 * which exceptions it throws for bad entries.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Xunit;

namespace GARRETRA.EC.AutoUpdate.Tests {
    public class UpdateTests {
        /// <summary>
        /// Only used to build paths; no directory is created.
        /// </summary>
        const string TmpDir = "/tmp/updates";

        [Fact]
        public void MsiEntryRunsMsiexecWithPackageAndLogPath() {
            // The lowercase msi still maps to CommandType.MSI, so the type is matched without
            // regard to case.
            var update = new Update(XElement.Parse(
                "<update sequence='2'><url>http://127.0.0.1/pkgs/patch.msi</url>" +
                "<command><commandType>msi</commandType><args>/i \"{0}\" /l*v \"{1}\"</args></command></update>"), TmpDir);

            Assert.Equal(2, update.Sequence);
            Assert.Equal(CommandType.MSI, update.CommandType);
            Assert.Equal("patch.msi", update.FileName);
            Assert.Equal(Path.Combine(TmpDir, "patch.msi"), update.FullPathToFile);
            Assert.Equal("msiexec", update.CommandFileName);
            Assert.StartsWith(TmpDir, update.MsiLog);
            // For MSI entries {0} becomes the package path and {1} the log path inside the temp
            // directory.
            Assert.Equal($"/i \"{update.FullPathToFile}\" /l*v \"{update.MsiLog}\"", update.CommandArgs);
        }

        [Fact]
        public void ExeEntryRunsTheDownloadedFileWithArgsUnchanged() {
            var update = new Update(XElement.Parse(
                "<update sequence='1'><url>file:///srv/setup.exe</url>" +
                "<command><commandType>EXE</commandType><args>/quiet {0}</args></command></update>"), TmpDir);

            // An EXE entry runs the downloaded file itself, and its args keep any {0} as written.
            Assert.Equal(CommandType.EXE, update.CommandType);
            Assert.Equal(Path.Combine(TmpDir, "setup.exe"), update.CommandFileName);
            Assert.Equal("/quiet {0}", update.CommandArgs);
        }

        /// <summary>
        /// A missing url, command, commandType or args gives XmlException; a missing sequence, a
        /// non-numeric one or an unknown type each fail with a different exception.
        /// </summary>
        [Theory]
        [InlineData("<u sequence='1'><command><commandType>EXE</commandType><args/></command></u>", typeof(XmlException))]
        [InlineData("<u sequence='1'><url>file:///a.exe</url></u>", typeof(XmlException))]
        [InlineData("<u sequence='1'><url>file:///a.exe</url><command><args/></command></u>", typeof(XmlException))]
        [InlineData("<u sequence='1'><url>file:///a.exe</url><command><commandType>EXE</commandType></command></u>", typeof(XmlException))]
        [InlineData("<u><url>file:///a.exe</url><command><commandType>EXE</commandType><args/></command></u>", typeof(NullReferenceException))]
        [InlineData("<u sequence='x'><url>file:///a.exe</url><command><commandType>EXE</commandType><args/></command></u>", typeof(FormatException))]
        [InlineData("<u sequence='1'><url>file:///a.exe</url><command><commandType>BAT</commandType><args/></command></u>", typeof(ArgumentException))]
        public void BadEntriesThrowAsDocumented(string xml, Type expected) {
            Assert.Throws(expected, () => new Update(XElement.Parse(xml), TmpDir));
        }
    }
}

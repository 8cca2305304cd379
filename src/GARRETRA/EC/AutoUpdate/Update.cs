/*
 * Turns one update element of a manifest into a command ready to run. It reads the sequence
 * number, download URL, command type and arguments. It maps the download to a same-named file in
 * the temp directory and picks either msiexec or the downloaded executable as the program. A
 * missing url, command, commandType or args element raises XmlException. An unknown command type
 * or a non-numeric sequence throws from parsing.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace GARRETRA.EC.AutoUpdate {
    enum CommandType {
        MSI,
        EXE
    }

    class Update {

        internal CommandType CommandType { get; private set; }
        internal string CommandFileName { get; private set; }
        internal string CommandArgs { get; private set; }

        internal Uri DownloadUri { get; private set; }
        internal string FileName { get; private set; }
        internal string FullPathToFile { get; private set; }
        internal string MsiLog { get; private set; }

        internal int Sequence { get; private set; }

        internal Update(XElement elementXml, string tmpDir) {

            // Read sequence, download URL and command type from XML
            Sequence = int.Parse(elementXml.Attribute("sequence").Value);
            XElement commandElementXml = elementXml.Element("command") ?? throw new XmlException("command not found in XML");
            DownloadUri = new Uri(ExtractStringFromXElement(elementXml, "url"));
            // Case is ignored, so "msi" or "Exe" is accepted. Any other name throws
            // ArgumentException.
            CommandType = (CommandType)Enum.Parse(typeof(CommandType), ExtractStringFromXElement(commandElementXml, "commandType"), true);

            // Build local path of the downloaded file
            FileName = Path.GetFileName(DownloadUri.LocalPath);
            FullPathToFile = Path.Combine(tmpDir, FileName);
            string args = ExtractStringFromXElement(commandElementXml, "args");

            // Create msiLog path
            MsiLog = Path.Combine(tmpDir, string.Format("{0:yyyy-MM-dd_hh-mm-ss-tt}.txt", DateTime.Now));

            // Set CommandFileName
            switch (CommandType) {
                case CommandType.MSI:
                    CommandFileName = "msiexec";
                    // Here args is a format string: {0} becomes the package path and {1} the log
                    // path.
                    CommandArgs = string.Format(args, FullPathToFile, MsiLog);
                    break;
                case CommandType.EXE:
                    // The downloaded file itself is run, and args is passed through unformatted.
                    CommandFileName = FullPathToFile;
                    CommandArgs = args;
                    break;
            }
        }

        static string ExtractStringFromXElement(XElement xElement, string elementName) {
            XElement element = xElement.Element(elementName);
            if (element == null) {
                throw new XmlException(string.Format("{0} not found in XML", elementName));
            }
            return element.Value;
        }
    }
}

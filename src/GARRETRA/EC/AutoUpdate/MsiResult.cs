/*
 * Holds an installer's integer return code and its log file path.
 */
namespace GARRETRA.EC.AutoUpdate {
    internal class MsiResult {
        public int ReturnCode { get; set; }
        public string LogLocation { get; set; } // For MSI Returns
    }
}

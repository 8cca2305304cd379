using System;
using System.Runtime.InteropServices;
using Certificates;

namespace GARRETRA.EC.AutoUpdate.WinVerify
{
    internal static class WinTrust
    {
        /// <summary>
        /// WINTRUST_ACTION_GENERIC_VERIFY_V2: verifies a file's Authenticode signature.
        /// </summary>
        private static readonly Guid WintrustActionGenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false)]
        private static extern int WinVerifyTrust(nint hwnd, ref Guid pgActionID, ref WINTRUST_DATA pWVTData);

        /// <summary>
        /// True only when WinVerifyTrust returns 0, that is when the file's signature is intact and
        /// trusted. Revocation is not checked here; PackageValidator checks the chain afterwards.
        /// </summary>
        internal static bool IsTrusted(string path)
        {
            Guid action = WintrustActionGenericVerifyV2;
            using (WINTRUST_FILE_INFO fileInfo = new WINTRUST_FILE_INFO(path, Guid.Empty))
            {
                WINTRUST_DATA data = new WINTRUST_DATA(fileInfo);
                try
                {
                    return WinVerifyTrust(IntPtr.Zero, ref action, ref data) == 0;
                }
                finally
                {
                    data.Dispose();
                }
            }
        }
    }
}

using System;

using System.Runtime.InteropServices;

namespace Certificates
{
    #region structures
    /// <summary>
    /// Tells the WinVerifyTrust function which file to check and how.
    /// </summary>
    /// <remarks>
    /// The WINTRUST_DATA structure is used when calling WinVerifyTrust to pass necessary information
    /// into the trust providers. Here it always points at a single file, asks for no UI and no
    /// revocation checks.<br/>
    /// <br/>
    /// This structure contains references that must be cleaned up with dispose
    /// </remarks>
    /// <see cref="http://msdn.microsoft.com/en-us/library/aa388205%28VS.85%29.aspx"/>
	[StructLayout(LayoutKind.Sequential)]
	internal struct WINTRUST_DATA : IDisposable
	{
		private const uint WTD_UI_NONE = 2;
		private const uint WTD_REVOKE_NONE = 0;
		private const uint WTD_CHOICE_FILE = 1;
		private const uint WTD_STATEACTION_IGNORE = 0;
		private const uint WTD_REVOCATION_CHECK_NONE = 0x10;

		public uint cbStruct;
		public nint pPolicyCallbackData;
		public nint pSIPClientData;
		public uint dwUIChoice;
		public uint fdwRevocationChecks;
		public uint dwUnionChoice;
		public nint pFile;
		public uint dwStateAction;
		public nint hWVTStateData;
		public nint pwszURLReference;
		public uint dwProvFlags;
		public uint dwUIContext;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="fileInfo">The file to check; it is copied into unmanaged memory</param>
        public WINTRUST_DATA(WINTRUST_FILE_INFO fileInfo)
        {
            cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA));
            pPolicyCallbackData = IntPtr.Zero;
            pSIPClientData = IntPtr.Zero;
            dwUIChoice = WTD_UI_NONE;
            fdwRevocationChecks = WTD_REVOKE_NONE;
            dwUnionChoice = WTD_CHOICE_FILE;

            // The native structure holds a pointer to the file info, so it is copied into
            // unmanaged memory that stays owned here until Dispose is called.
            this.pFile = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
            Marshal.StructureToPtr(fileInfo, this.pFile, false);

            dwStateAction = WTD_STATEACTION_IGNORE;
            hWVTStateData = IntPtr.Zero;
            pwszURLReference = IntPtr.Zero;
            dwProvFlags = WTD_REVOCATION_CHECK_NONE;
            dwUIContext = 0;
        }

        /// <summary>
        /// Free memory
        /// </summary>
        public void Dispose()
        {
            // DestroyStructure frees the copy of the path that StructureToPtr made.
            if (pFile != IntPtr.Zero)
            {
                Marshal.DestroyStructure(this.pFile, typeof(WINTRUST_FILE_INFO));
				Marshal.FreeHGlobal(pFile);
				pFile = IntPtr.Zero;
			}
		}
	}
	#endregion structures

}

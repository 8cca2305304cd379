using System;

using System.Runtime.InteropServices;

namespace Certificates
{
    #region structures
    /// <summary>
    /// Identifies the file to be checked by the WinVerifyTrust function.
    /// </summary>
    /// <remarks>
    /// The WINTRUST_FILE_INFO structure identifies a single file that is being bound in trust by an application. 
    /// This structure contains information about that file.<br/>
    /// <br/>
    /// This structure contains references that must be cleaned up with dispose
    /// </remarks>
    /// <see cref="http://msdn.microsoft.com/en-us/library/aa388208%28VS.85%29.aspx"/>
	[StructLayout(LayoutKind.Sequential)]
	internal struct WINTRUST_FILE_INFO : IDisposable
	{
		public uint cbStruct;
		[MarshalAs(UnmanagedType.LPTStr)]
		public string pcwszFilePath ;
		public nint hFile ;
		public nint pgKnownSubject;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="fileName">Path of file to check</param>
        /// <param name="subject">This parm is optional. Guid of the file. Viewable in shell properties.</param>
        public WINTRUST_FILE_INFO(string fileName, Guid subject)
        {
            // cbStruct must hold this structure's marshalled size, because the native side reads
            // it to tell which layout it was handed.
            cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
            pcwszFilePath = fileName;

            // An empty Guid means no known subject, so the pointer stays zero and Dispose has
            // nothing to free.
            if (subject != Guid.Empty)
            {
                // The native structure holds a pointer to the Guid, so it is copied into unmanaged
                // memory that stays owned here until Dispose is called.
                this.pgKnownSubject = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
                Marshal.StructureToPtr(subject, this.pgKnownSubject, true);
            }
            else
            {
                this.pgKnownSubject = IntPtr.Zero;
            }
            this.hFile = IntPtr.Zero;
        }

        /// <summary>
        /// Free memory
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Free memory
        /// </summary>
        /// <param name="disposing">disposing</param>
        private void Dispose(bool disposing)
        {
            // Only memory allocated in the constructor is released; a zero pointer means no Guid
            // was supplied.
            if (pgKnownSubject != IntPtr.Zero)
            {
                Marshal.DestroyStructure(this.pgKnownSubject,typeof(Guid));
				Marshal.FreeHGlobal(pgKnownSubject);
			}
		}
	}
	#endregion structures

}

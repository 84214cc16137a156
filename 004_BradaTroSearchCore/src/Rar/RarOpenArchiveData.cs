using System.Runtime.InteropServices;

namespace BradaTro.Search.Core.Rar
{
    /// This is the structure used to communicate with the dynamic-link library file UnRar.dll.
    public struct RarOpenArchiveData
    {
        /// ByValTStr
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=260)]
        public string ArcName;

        public uint OpenMode;

        public uint OpenResult;

        [MarshalAs(UnmanagedType.LPStr)]
        public string CmtBuf;

        public uint CmtBufSize;

        public uint CmtSize;
        public uint CmtState;

        /// <summary>
        /// Fills the comment buffer with 65536 nulls and records that size so the library has room
        /// to copy an archive comment into CmtBuf.
        /// </summary>
        public void Initialize()
        {
            CmtBuf = new string('\0',CMT_BUF_SIZE);
            CmtBufSize = CMT_BUF_SIZE;
        }

        const int CMT_BUF_SIZE = 65536;
    }
}

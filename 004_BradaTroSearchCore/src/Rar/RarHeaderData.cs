/*
 * Sequential structures that mirror unrar.dll's open-archive and header records, so their fields
 * marshal in the native order and sizes; Initialize allocates the inline arrays at their SizeConst
 * lengths before a structure is handed to the library.
 */
using System.Runtime.InteropServices;

namespace BradaTro.Search.Core.Rar
{
    /// <summary>
    /// unrar.dll's RAROpenArchiveDataEx: RAROpenArchiveData with the wide archive name, flags and
    /// reserved space (RarOpenArchiveData is the other structure, for RAROpenArchive).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RarOpenArchiveDataEx
    {
        /// <summary>
        /// Both names are marshalled as pointers, the first to an ANSI string and the second to a
        /// UTF-16 string.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string ArcName;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string ArcNameW;
        /// <summary>
        /// The caller sets OpenMode, and the library writes its status code back into OpenResult.
        /// </summary>
        public uint OpenMode;
        public uint OpenResult;
        /// <summary>
        /// Pointer to the caller's comment buffer; CmtBufSize gives its capacity, and the library
        /// fills in CmtSize and CmtState.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string CmtBuf;
        public uint CmtBufSize;
        public uint CmtSize;
        public uint CmtState;
        public uint Flags;
        /// <summary>
        /// Inline block of 32 uints that is part of the native layout.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public uint[] Reserved;

        public void Initialize()
        {
            Reserved = new uint[32];
        }
    }

    /// <summary>
    /// unrar.dll's RARHeaderData, read by RARReadHeader.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct RarHeaderData
    {
        /// <summary>
        /// Inline buffers of 260 ANSI characters each (CharSet.Ansi), matching the native fixed
        /// char arrays.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string ArcName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string FileName;
        public uint Flags;
        public uint PackSize;
        public uint UnpSize;
        public uint HostOS;
        public uint FileCRC;
        public uint FileTime;
        public uint UnpVer;
        public uint Method;
        public uint FileAttr;
        [MarshalAs(UnmanagedType.LPStr)]
        public string CmtBuf;
        public uint CmtBufSize;
        public uint CmtSize;
        public uint CmtState;
    }

    /// <summary>
    /// unrar.dll's RARHeaderDataEx, read by RARReadHeaderEx: names in both encodings, 64-bit sizes
    /// in two halves.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct RarHeaderDataEx
    {
        /// <summary>
        /// The narrow names stay raw 1024-byte buffers, while the W fields are inline
        /// 1024-character UTF-16 strings under CharSet.Unicode.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
        public byte[] ArcName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
        public string ArcNameW;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
        public byte[] FileName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
        public string FileNameW;
        public uint Flags;
        /// <summary>
        /// The 64-bit size is rebuilt as (PackSizeHigh &lt;&lt; 32) | PackSize, so PackSizeHigh 1
        /// with PackSize 0 gives 4,294,967,296 bytes; UnpSize pairs with UnpSizeHigh the same way.
        /// </summary>
        public uint PackSize;
        public uint PackSizeHigh;
        public uint UnpSize;
        public uint UnpSizeHigh;
        public uint HostOS;
        public uint FileCRC;
        public uint FileTime;
        public uint UnpVer;
        public uint Method;
        public uint FileAttr;
        [MarshalAs(UnmanagedType.LPStr)]
        public string CmtBuf;
        public uint CmtBufSize;
        public uint CmtSize;
        public uint CmtState;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
        public uint[] Reserved;

        /// <summary>
        /// Allocates all three inline arrays at the exact lengths declared in their SizeConst
        /// attributes.
        /// </summary>
        public void Initialize()
        {
            ArcName = new byte[1024];
            FileName = new byte[1024];
            Reserved = new uint[1024];
        }
    }
}

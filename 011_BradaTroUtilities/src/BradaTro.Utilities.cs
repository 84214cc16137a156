using System;
using System.Collections;
using System.IO;
using System.Security;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Data;
using System.Text;
using System.Data.OleDb;
using System.DirectoryServices;
using Microsoft.Win32;
using System.Net.Mail;

namespace BradaTro.Utilities
{
	/// <summary>
	/// Reads and writes settings of an INI file through the Win32 profile API.
	/// </summary>
	[SecurityPermissionAttribute(SecurityAction.Demand, UnmanagedCode=true)]
	public class IniFile
	{
		[DllImport("Kernel32.dll")]
		private static extern bool WritePrivateProfileString(string section, 
			string key, string val, string filename);
		[DllImport("Kernel32.dll")]
		private static extern int GetPrivateProfileInt(string section,
			string key, int dflt, string filename);
		[DllImport("Kernel32.dll")]
		private static extern int GetPrivateProfileString(string section,
			string key, string dflt, System.Text.StringBuilder buf, 
			int nBufLen, string filename);
		private string iniFileName;
		private Hashtable settings = new Hashtable();
		/// <summary>
		/// Reads and writes use this section until Section is changed.
		/// </summary>
		private string currentSection = "Settings";
		
		public string Section
		{
			get {return currentSection;}
			set {currentSection = value;}
		}
		public IniFile (string fn)
		{
			// The profile API looks in the Windows directory when given a bare file name, so the
			// path is made absolute against the current directory.
			iniFileName = System.IO.Path.GetFullPath(fn);
		}
		public int GetIntVal(string key, int dflt)
		{
			// GetPrivateProfileInt returns dflt when the section or key is absent.
			return GetPrivateProfileInt(currentSection,key,dflt,iniFileName);
		}
		/// <summary>
		/// Returns the requested key of the current section as a string, or the default if not found.
		/// </summary>
		public string GetStrVal(string key, string dflt)
		{
			// Values longer than 255 characters are cut to fit the buffer, leaving room for the
			// terminator.
			System.Text.StringBuilder buffer = new System.Text.StringBuilder(256);
			GetPrivateProfileString(currentSection,key,dflt,buffer, buffer.Capacity, iniFileName);
			return buffer.ToString();
		}
		public void SetVal(string key, string val)
		{
			WritePrivateProfileString(currentSection,key,val,iniFileName);
		}
		public void SetVal(string key, int val)
		{
			WritePrivateProfileString(currentSection,key,val.ToString(),iniFileName);
		}
	}

	/// <summary>
	/// Wraps one HKLM key whose path is read from usekey in the registrykey section of the given
	/// INI file. Dispose closes that key.
	/// </summary>
	public class LANDETRORegistry : IDisposable
	{
		protected RegistryKey regKey;
		protected bool use32bit;

		public LANDETRORegistry(string reginifile)
			: this(reginifile, true)
		{
		}
		
		public LANDETRORegistry(string reginifile, bool use32bit)
		{
			this.use32bit = use32bit;

			SecurityPermission permission;
			permission = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
			// The Assert covers only this frame, so each member that touches the registry repeats
			// it.
			permission.Assert();	// give user code permission to call unmanaged code

			IniFile inifile = new IniFile(reginifile);
			inifile.Section = "registrykey";
			// An IntPtr size of 8 means a 64-bit process. A 32-bit process already sees the 32-bit
			// view, so no rewrite is needed there.
			if (this.use32bit && IntPtr.Size == 8)
			{
				// On a 64-bit process with use32bit set, the key is first tried under the 32-bit
				// view. For example, SOFTWARE\A\B becomes SOFTWARE\Wow6432Node\A\B. Replace is
				// case-sensitive, so a path written as Software\ is left as is.
				this.regKey = Registry.LocalMachine.OpenSubKey(inifile.GetStrVal("usekey", "").Replace(@"SOFTWARE\", @"SOFTWARE\Wow6432Node\"));
			}
			// This is reached when the Wow6432Node path did not open, when use32bit is false, or
			// in a 32-bit process. If this open also fails, regKey stays null and every accessor
			// throws.
			if (this.regKey == null)
			{
				this.regKey = Registry.LocalMachine.OpenSubKey(inifile.GetStrVal("usekey", ""));
			}
		}

		public LANDETRORegistry(string reginifile, string machineName)
			: this(reginifile, machineName, true)
		{
		}

		public LANDETRORegistry(string reginifile, string machineName, bool use32bit)
		{
			this.use32bit = use32bit;

			SecurityPermission permission;
			permission = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
			permission.Assert();	// give user code permission to call unmanaged code

			IniFile inifile = new IniFile(reginifile);
			inifile.Section = "registrykey";
			// The base key is closed when this block ends. The subkey from OpenSubKey has its own
			// handle and stays open until Dispose.
			using (RegistryKey keyBase = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, machineName))
			{
				if (this.use32bit && IntPtr.Size == 8)
				{
					this.regKey = keyBase.OpenSubKey(inifile.GetStrVal("usekey", "").Replace(@"SOFTWARE\", @"SOFTWARE\Wow6432Node\"));
				}
				if (this.regKey == null)
				{
					this.regKey = keyBase.OpenSubKey(inifile.GetStrVal("usekey", ""));
				}
			}
		}

		/// <summary>
		/// Returns integer value setting for the specified target key.
		/// </summary>
		/// <param name="relPath">Relative path from parent key</param>
		/// <param name="key">Key to read on relative path from parent key</param>
		public int GetIntVal(string relPath, string key)
		{
			SecurityPermission permission;
			permission = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
			permission.Assert();	// give user code permission to call unmanaged code

			RegistryKey keyTarget = null;
			try
			{
				if (relPath != "")
					keyTarget = regKey.OpenSubKey(relPath);	// get subkey
				else
					keyTarget = regKey;
				// If the subkey or value is missing, this throws instead of returning a default. A
				// value that is not a DWORD fails the cast.
				return (int)keyTarget.GetValue(key);// just get value for the specified key
			}
			finally
			{
				// Close only a subkey opened here. With an empty relPath, keyTarget is the shared
				// regKey, which must stay open until Dispose.
				if (keyTarget != null && relPath != "")
					keyTarget.Close();
			}
		}

		public string GetStringVal(string relPath, string key)
		{
			SecurityPermission permission;
			permission = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
			permission.Assert();	// give user code permission to call unmanaged code

			RegistryKey keyTarget = null;
			try
			{
				if (relPath != "")
					keyTarget = regKey.OpenSubKey(relPath);	// get subkey
				else
					keyTarget = regKey;
				return keyTarget.GetValue(key).ToString();	// just get value for the specified key
			}
			finally
			{
				if (keyTarget != null && relPath != "")
					keyTarget.Close();
			}
		}

		public byte[] GetBinaryVal(string relPath, string key)
		{
			SecurityPermission permission;
			permission = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
			permission.Assert();	// give user code permission to call unmanaged code

			RegistryKey keyTarget = null;
			try
			{
				if (relPath != "")
					keyTarget = regKey.OpenSubKey(relPath);	// get subkey
				else
					keyTarget = regKey;
				return (byte[])keyTarget.GetValue(key);		// just get value for the specified key
			}
			finally
			{
				if (keyTarget != null && relPath != "")
					keyTarget.Close();
			}
		}

		public void SetIntVal(string relPath, string key, int newValue)
		{
			SecurityPermission permission;
			permission = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
			permission.Assert();	// give user code permission to call unmanaged code

			RegistryKey keyTarget = null;
			try
			{
				if (relPath != "")
					keyTarget = regKey.OpenSubKey(relPath, true);	// get subkey with 'writable' permissions
				else
					keyTarget = regKey;
				// An int is stored as a DWORD. The string and byte[] overloads below store REG_SZ
				// and REG_BINARY.
				keyTarget.SetValue(key, newValue);					// path already determined, just set value for the specified key
			}
			finally
			{
				if (keyTarget != null && relPath != "")
					keyTarget.Close();
			}
		}

		public void SetStringVal(string relPath, string key, string newValue)
		{
			SecurityPermission permission;
			permission = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
			permission.Assert();	// give user code permission to call unmanaged code

			RegistryKey keyTarget = null;
			try
			{
				if (relPath != "")
					keyTarget = regKey.OpenSubKey(relPath, true);	// get subkey with 'writable' permissions

				else
					keyTarget = regKey;
				keyTarget.SetValue(key, newValue);	// path already determined, just set value for the specified key
			}
			finally
			{
				if (keyTarget != null && relPath != "")
					keyTarget.Close();
			}
		}

		public void SetBinaryVal(string relPath, string key, byte[] newValue)
		{
			SecurityPermission permission;
			permission = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
			permission.Assert();	// give user code permission to call unmanaged code

			RegistryKey keyTarget = null;
			try
			{
				if (relPath != "")
					keyTarget = regKey.OpenSubKey(relPath, true);	// get subkey with 'writable' permissions
				else
					keyTarget = regKey;
				keyTarget.SetValue(key, newValue);		// path already determined, just set value for the specified key
			}
			finally
			{
				if (keyTarget != null && relPath != "")
					keyTarget.Close();
			}
		}


		#region IDisposable Members

		public void Dispose()
		{
			if (regKey != null) regKey.Close();
		}

		#endregion
	}
	public class Unicode
	{
		public Unicode()
		{
		}
		#region utils for converting text to unicode so we can write it to database true unicode way..

		/// <summary>
		/// Removes unicode charachters which are not allowed in xml document from a string..
		/// 
		/// According to unicode specification: 
		/// http://www.unicode.org/versions/Unicode4.0.0/ch16.pdf
		/// page 17:
		/// ..16.7 Noncharacters
		///		U+FDD0..U+FDEF
		///		U+FFFE
		///		U+FFFF
		///		and paired values for each of these: U+1FFFE, U+1FFFF .. U+1FFFF, U+2FFFE, U+2FFFF ...
		///		So valid chars are:
		///		U+0000..FDD0-1,FDEF+1..FFFE-1, E000 } + valid range not exceededing U+10FFFF
		/// 
		/// also according to http://www.w3.org/TR/REC-xml/#dt-character
		/// Char ::= #x9 | #xA | #xD | #x20 to #xD7FF | #xE000 to #xFFFD | #x10000 to #x10FFFF
		/// 
		/// So valid non-surrogate chars are:
		/// 
		///		#x9 | #xA | #xD | [#x20 to #xD7FF] U+FDD0..U+FDEF | U+FFFD..U+FFFF | U+10000..U+FDD0-1,FDEF+1..FFFE-1, E000-U+FFFD } + valid range not exceededing U+10FFFF
		/// http://www.unicode.org/faq/figures/surrogate_areas.gif
		/// HIGH SURROGATE AREA (D800..DBFF)  
		/// LOW SURROGATE AREA (DC00..DFFF)
		/// 
		/// SO:
		/// we must check for surrogate pairs and skip appropriate it its have any other roll then a surrogate...
		/// </summary>
		public static string SanitizeString(string s)
		{
			// A null s throws here.
			StringBuilder sb = new StringBuilder(s.Length);
            int i, len = s.Length;
            char c;
            for (i = 0; i < len; i++)
            {
                // Surrogate pair in .NET is 2 chars:
                // High Surrogate  range:     U+D800 to U+DBFF
                // Low Surrogate range:       U+DC00 to U+DFFF
                // Valid xml char ::= #x9 | #xA | #xD | #x20 to #xD7FF | #xE000 to #xFFFD | #x10000 to #x10FFFF
                c = s[i];
                // Each surrogate is judged against its neighbours in the input, not the output.
                // For example, D800 D800 DC00 becomes space D800 DC00, because the first high
                // surrogate is followed by another high one. Control characters below space, other
                // than tab, CR and LF, also become spaces.
                if (c >= (char)0xD800 && c <= (char)0xDBFF)
                {
                    // Must be followed by a low surrogate.
                    if (i + 1 < len)
                    {
                        if (!(s[i + 1] >= (char)0xDC00 && s[i + 1] <= (char)0xDFFF))
                            c = (char)32; // replace an invalid surrogate with a space.
                    }
                    else
                        c = (char)32; // replace an invalid surrogate with a space.
                }
                // Plane-0 Control Chars
                else if (c < ' ' && c != '\t' && c != '\r' && c != '\n')
                    c = (char)32;
                else if (c >= (char)0xDC00 && c <= (char)0xDFFF)
                {
                    // Must be preceded by a high surrogate.
                    if (i > 0)
                    {
                        // Reading the original s[i - 1] is consistent, because a high surrogate
                        // followed by a low one is never replaced.
                        if (!(s[i - 1] >= (char)0xD800 && s[i - 1] <= (char)0xDBFF))
                            c = (char)32; // replace an invalid surrogate with a space.
                    }
                    else
                        c = (char)32; // replace an invalid surrogate with a space.
                }
                else if (c == (char)0xFFFF || c == (char)0xFFFE)
                    c = (char)32; // replace invalid characters with a space
                else if (c >= (char)0xFDD0 && c <= (char)0xFDEF)
                    c = (char)32; // replace invalid characters with a space
                // Exactly one character is appended per input character, so the output has the
                // same length and indices as the input.
                sb.Append(c);
            }
            return sb.ToString();
		}
		#endregion
	}
}

/*
 * Builds random temporary file paths and folder names, runs a callback with a temporary file path
 * and hands that path to FileHelper.SafeDelete afterwards, and compares directory paths.
 * GetRandomTempFilePath and UsingTempFile build on GetRandomFileName, which normalizes the
 * extension.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using Microsoft.Win32;



namespace BradaTro.Outlook.Addon.Core {
	public static class PathHelper {

		private const String traceCat = "Outlook.Addon";



		/// <summary>
		/// Returns the fully qualified path of a possibly nonexisting random temporary file.
		/// </summary>
		public static String GetRandomTempFilePath(String extension = ".tmp") {
			var tempFolderPath = Path.GetTempPath();
			var tempFilename = PathHelper.GetRandomFileName(extension);
			var tempFilePath = Path.Combine(tempFolderPath, tempFilename);
			return tempFilePath;
		}

		/// <summary>
		/// Returns the name and extension of a possibly nonexisting random file.
		/// </summary>
		public static String GetRandomFileName(String extension = ".tmp") {
			// Path.GetRandomFileName returns a name with one dot; that dot is removed before the
			// extension is appended, so "txt" and ".txt" give the same result, while a null
			// extension keeps the random name unchanged.
			var filename = Path.GetRandomFileName();

			if ( extension != null ) {
				if ( !extension.StartsWith(".") ) {
					extension = "." + extension;
				}
				filename = filename.Replace(".", "") + extension;
			}

			return filename;
		}


		public static String GetRandomFolderName() {
			var foldername = Path.GetRandomFileName();
			foldername = foldername.Replace(".", "");
			return foldername;
		}

		public static void UsingTempFile(String extension, Action<String> action) {
			PathHelper.UsingTempFile(extension, action.ReturnTrue());
		}

		/// <summary>
		/// The file itself is never created here; the path reaches FileHelper.SafeDelete in a
		/// finally block, so cleanup is attempted even when the callback throws.
		/// </summary>
		public static TResult UsingTempFile<TResult>(String extension, Func<String, TResult> function) {
			var tempFilePath = PathHelper.GetRandomTempFilePath(extension);
			try {
				return function.Invoke(tempFilePath);
			} finally {
				FileHelper.SafeDelete(tempFilePath);
			}
		}



		public static Boolean AreDirectoryPathsEqual(String dirPathA, String dirPathB) {
			// The reference check also covers both paths being null, which counts as equal.
			if ( Object.ReferenceEquals(dirPathA, dirPathB) ) {
				return true;
			}

			// Only one of the two paths is null
			if ( dirPathA == null || dirPathB == null ) {
				return false;
			}

			// GetFullPath resolves relative paths against the current directory, and trimming
			// trailing backslashes makes "C:\temp\" equal "C:\temp".
			dirPathA = Path.GetFullPath(dirPathA).TrimEnd(new char[] { '\\' });
			dirPathB = Path.GetFullPath(dirPathB).TrimEnd(new char[] { '\\' });

			// Ignore cases (= C:\temp\foo.txt == c:\TEMP\FOO.txt)
			return String.Equals(dirPathA, dirPathB, StringComparison.InvariantCultureIgnoreCase);
		}
	}
}

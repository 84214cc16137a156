using System;
using System.Linq;
using System.Reflection;

namespace BradaTro.Outlook.Addon.Core {
	/// <summary>
	/// Loads metadata information about an assembly.
	/// </summary>
	public class AssemblyMetadata {
		/// <summary>
		/// Gets the version of the assembly.
		/// </summary>
		public Version Version { get; private set; }

		/// <summary>
		/// Gets the name of the product.
		/// </summary>
		public string Product { get; private set; }

		/// <summary>
		/// Gets the name of the company.
		/// </summary>
		public string Company { get; private set; }

		/// <summary>
		/// Gets the copyright notice.
		/// </summary>
		public string Copyright { get; private set; }

		/// <summary>
		/// Gets the code base — the full path to the location of the assembly.
		/// </summary>
		public string CodeBaseFilePath { get; private set; }

		/// <summary>
		/// Gets the code base directory — the path to the directory in which the code base file lies
		/// </summary>
		public string CodeBaseDirectoryPath { get; private set; }

		/// <summary>
		/// Constructor.
		/// </summary>
		private AssemblyMetadata() {
		}

		/// <summary>
		/// Loads the metadata of an assembly
		/// </summary>
		/// <param name="assembly">The assembly from which to load the metadata</param>
		/// <returns>A metadata object containing the metadata of the assembly</returns>
		/// <exception cref="ArgumentNullException"><paramref name="assembly"/> is <b>null</b></exception>
		public static AssemblyMetadata Load(Assembly assembly) {
			// Checked up front so a null assembly fails with a clear argument error rather than
			// inside GetName.
			if (assembly == null) { throw new ArgumentNullException("assembly"); }

			var metadata = new AssemblyMetadata();
			var name = assembly.GetName();
			metadata.Version = name.Version;
			metadata.Product = LoadAttributeValue<AssemblyProductAttribute, string>(assembly, "", productAttribute => productAttribute.Product);
			metadata.Company = LoadAttributeValue<AssemblyCompanyAttribute, string>(assembly, "", companyAttribute => companyAttribute.Company);
			metadata.Copyright = LoadAttributeValue<AssemblyCopyrightAttribute, string>(assembly, "", copyrightAttribute => copyrightAttribute.Copyright);
			// Both paths come from DirectoryHelper; any failure there propagates out of Load.
			metadata.CodeBaseFilePath = DirectoryHelper.GetCodeBaseFilePath(assembly);
			metadata.CodeBaseDirectoryPath = DirectoryHelper.GetAssemblyCodeBaseDirectory(assembly);

			return metadata;
		}

		/// <summary>
		/// Loads the values of arbitrary attributes applied to an assembly
		/// </summary>
		/// <typeparam name="TAttribute">The type of the attribute to read</typeparam>
		/// <typeparam name="TValue">The data type of the value to read</typeparam>
		/// <param name="assembly">The assembly containing the attribute</param>
		/// <param name="defaultValue">A default value used when the attribute is not available in the assembly</param>
		/// <param name="readValue">A delegate that reads the value from an instance of the <see cref="Attribute">attribute</see></param>
		/// <returns>The value in the attribute or the default value when the attribute is not available in the assembly</returns>
		private static TValue LoadAttributeValue<TAttribute, TValue>(Assembly assembly, TValue defaultValue, Func<TAttribute, TValue> readValue)
			where TAttribute : Attribute {
			// Passing false skips inherited attributes; if several are applied, only the first
			// returned is used.
			var attribute = assembly.GetCustomAttributes(typeof(TAttribute), false)
				.OfType<TAttribute>().FirstOrDefault();
			if (attribute == null) {
				return defaultValue;
			}
			// The delegate's result is returned as is, so an attribute carrying null yields null,
			// not the default.
			var value = readValue(attribute);
			return value;
		}

		/// <summary>
		/// A stub of metadata in which all information is unavailable
		/// </summary>
		public static readonly AssemblyMetadata Empty = new AssemblyMetadata();
	}
}

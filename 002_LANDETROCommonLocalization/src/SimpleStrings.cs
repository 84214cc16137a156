/*
 * Looks up localized strings by ID through a ResourceManager that is built on first use and then
 * reused by every later call. BeginInit picks the resource assembly from the DefaultResource app
 * setting or the calling assembly. The first GetString call replaces the placeholder Source with
 * the assembly's file name plus ".strings" and creates the manager.
 */
using System;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Configuration;
using System.ComponentModel;
using System.Diagnostics;

namespace LANDETRO.Common.Localization
{
	/// <summary>
	/// Component that provides localized strings from a resource set.
	/// </summary>
	public class SimpleStrings : Component, ISupportInitialize
	{
		private string  _cat = "Localization Common";
		private const   string strDefSource = "[APPNAME].strings";

		protected ResourceManager LocRM;
		private string m_source;
		private Assembly m_assembly;
		public SimpleStrings()
		{
		}

		/// <summary>
		/// Both null and empty read back as the placeholder, which GetString takes to mean the base
		/// name should come from the assembly.
		/// </summary>
		[Description("Localization strings base")]
		[DefaultValue("[APPNAME].strings")]
		public string Source
		{
			get
			{
				if (m_source == null)
					return strDefSource;
				return m_source;
			}
			set
			{
				if (value == string.Empty)
				{
					m_source = strDefSource;
				}
				else
  				    m_source = value;
			}
		}

		// method for retrieving the localized strings.
		public string GetString(string strStringID)
		{
				if (this.LocRM == null)
				{
				  	if (m_assembly == null)
				  		m_assembly = System.Reflection.Assembly.GetCallingAssembly();
				  	// For an assembly loaded from Foo.dll, this gives the base name "Foo.strings".
				  	if (Source == strDefSource)
                        Source = Path.GetFileNameWithoutExtension(m_assembly.Location) + ".strings";

					this.LocRM = new ResourceManager(Source, m_assembly);
					LocRM.IgnoreCase = true;
				}

				// A failed lookup is traced and returned as an empty string instead of being
				// thrown.
				try
				{
                    return this.LocRM.GetString(strStringID);
				}
				catch (Exception ex)
				{
					Trace.WriteLine("Error: Failed to load resource manager: " + ex.Message, _cat);
					return "";
				}
		}

		public string GetString(string strStringID, Assembly assemblyCustom)
		{
			// Once a manager exists, assemblyCustom is no longer used, and lookup exceptions reach
			// the caller.
			if (this.LocRM == null)
			{
				if (Source == strDefSource)
					Source = Path.GetFileNameWithoutExtension(assemblyCustom.Location) + ".strings";

				this.LocRM = new ResourceManager(Source, assemblyCustom);
				LocRM.IgnoreCase = true;
			}

			return this.LocRM.GetString(strStringID);
		}

		public void BeginInit()
		{
            // An unset or empty setting, a load exception, or a null load result each fall back to
            // the calling assembly.
            string res = ConfigurationSettings.AppSettings["DefaultResource"];
            if (res != null && res != "")
			{
				try 
				{
					m_assembly = System.Reflection.Assembly.LoadWithPartialName(res);
				}
				catch (Exception ex)
				{
					Trace.WriteLine("Warning: Failed to load resource assembly: " + ex.Message, _cat);
					m_assembly = System.Reflection.Assembly.GetCallingAssembly();
				}
				if (m_assembly == null)
					m_assembly = System.Reflection.Assembly.GetCallingAssembly();
			}
			else
				m_assembly = System.Reflection.Assembly.GetCallingAssembly();
		}
		public void EndInit()
		{
		}
	}
}

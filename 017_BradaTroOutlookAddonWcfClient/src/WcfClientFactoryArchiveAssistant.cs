using System;
using System.Linq;
using System.Collections.Generic;
using System.Security.Principal;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using BradaTro.Outlook.Addon.Core;
using BradaTro.Outlook.Addon.WcfClient.Properties;
using BradaTro.Web.Services.Base;

namespace BradaTro.Outlook.Addon.WcfClient
{
	public partial class WcfClientFactoryArchiveAssistant : IClientFactory
	{
		// Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="WcfClientFactoryArchiveAssistant" /> class.
		/// </summary>
		public WcfClientFactoryArchiveAssistant() { }

		/// <summary>
		/// Initializes all static members of the <see cref="WcfClientFactoryArchiveAssistant" /> class.
		/// </summary>
		static WcfClientFactoryArchiveAssistant()
		{
			// Relative addresses come from the settings, e.g. "ArchiveAssistant.svc" for
			// AnonymousHttp. Keep the four values distinct so that no value ends with another one.
			// The suffix match in ResolveServiceEndpointOption(string) takes the first hit, and
			// dictionary order decides which one that is.
			ServiceRelativeAddresses = new Dictionary<ServiceEndpointOption, string> {
					{ ServiceEndpointOption.AnonymousHttp, Settings.Default.ServiceAddress_AnonymousArchiveAssistantHttp },
					{ ServiceEndpointOption.AnonymousHttps, Settings.Default.ServiceAddress_AnonymousArchiveAssistantHttps },
					{ ServiceEndpointOption.WindowsHttp, Settings.Default.ServiceAddress_WindowsArchiveAssistantHttp },
					{ ServiceEndpointOption.WindowsHttps, Settings.Default.ServiceAddress_WindowsArchiveAssistantHttps },
			};

			// The static constructor finishes before any member is used, so this always runs
			// before InitializeChannelFactory creates a binding.
			BasicHttpBindingFactory.FindCustomConfig();

			// Setup SSL server certificate validation handler
			ServicePointManager.ServerCertificateValidationCallback += ValidateServerCertificate;
		}

		// Properties

		private const string traceCat = "Outlook.Addon.WcfClient.Factory.ArchiveAssistant";
		internal static readonly Dictionary<ServiceEndpointOption, string> ServiceRelativeAddresses;
		/// <summary>
		/// Every ServiceEndpointOption used must have an entry here. Otherwise the indexer in
		/// InitializeChannelFactory throws KeyNotFoundException.
		/// </summary>
		internal static readonly Dictionary<ServiceEndpointOption, string> BindingConfigurationNames = new Dictionary<ServiceEndpointOption, string>
		{
			{ ServiceEndpointOption.AnonymousHttp, "BasicHttpContextBinding_IArchiveAssistantAnonymousHttp" },
			{ ServiceEndpointOption.AnonymousHttps, "BasicHttpContextBinding_IArchiveAssistantAnonymousHttps" },
			{ ServiceEndpointOption.WindowsHttp, "BasicHttpContextBinding_IArchiveAssistantWindowsHttp" },
			{ ServiceEndpointOption.WindowsHttps, "BasicHttpContextBinding_IArchiveAssistantWindowsHttps" }
		};
		/// <summary>
		/// One channel factory is cached per option for this instance. Access is guarded by locking
		/// this dictionary, and Dispose closes the cached factories.
		/// </summary>
		internal readonly Dictionary<ServiceEndpointOption, ChannelFactory<IArchiveAssistant>> ChannelFactories = new Dictionary<ServiceEndpointOption, ChannelFactory<IArchiveAssistant>>();
		private bool isDisposed;

		/// <summary>
		/// Gets whether SSL policy errors of the server certificate are to be ignored.
		/// </summary>
		/// <returns>Value of the IgnoreSslPolicyErrors setting.</returns>
		public static bool IgnoreSslPolicyErrors => Core.Properties.Settings.Default.IgnoreSslPolicyErrors;

		/// <summary>
		/// Validates the server certificate.
		/// </summary>
		/// <param name="sender">The request; only one to the add-in's services may ignore the errors.</param>
		/// <param name="certificate">Not used.</param>
		/// <param name="chain">Not used.</param>
		/// <param name="sslPolicyErrors">SSL policy errors.</param>
		/// <returns>True if there are no SSL policy errors or they are to be ignored.</returns>
		internal static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			if (SslPolicyErrors.None == sslPolicyErrors)
				return true;

			// Errors are accepted only when the setting allows it and
			// WcfClientFactory.IsServiceRequest accepts the sender. The callback is process-wide
			// and is added once, from this static constructor.
			return WcfClientFactory.IgnoreSslPolicyErrors && WcfClientFactory.IsServiceRequest(sender);
		}

		public ArchivingCoordinator ArchivingCoordinator { get; protected set; }

		// Methods

		/// <summary>
		/// Verifies the client factory is open.
		/// </summary>
		protected virtual void VerifyOpen()
		{
			if (isDisposed)
				throw new ObjectDisposedException(GetType().Name);
		}

		/// <summary>
		/// Gets the channel factory for the specified service endpoint option.
		/// </summary>
		/// <param name="option">Service endpoint option.</param>
		/// <returns>
		/// Channel factory.
		/// </returns>
		internal ChannelFactory<IArchiveAssistant> GetChannelFactory(ServiceEndpointOption option)
		{
			ChannelFactory<IArchiveAssistant> result;

			// VerifyOpen and the add happen under the same lock that Dispose takes. A factory
			// therefore cannot be added after Dispose has cleared the cache.
			lock (ChannelFactories)
			{
				// Ensure the instance has not been disposed
				VerifyOpen();

				// Check whether channel factory has already been created
				if (!ChannelFactories.TryGetValue(option, out result))
				{
					// Creating the factory inside the lock means concurrent first calls for one
					// option build only one factory.
					result = InitializeChannelFactory(option);
					ChannelFactories.Add(option, result);
				}
			}

			return result;
		}

		/// <summary>
		/// Initializes the channel factory for the specified service endpoint option.
		/// </summary>
		/// <param name="option">Service endpoint option.</param>
		/// <returns>Initialized channel factory.</returns>
		private static ChannelFactory<IArchiveAssistant> InitializeChannelFactory(ServiceEndpointOption option)
		{
			Trace.WriteLine(string.Format("Creating WCF client channel factory for option {0}...", option), traceCat);

			var configurationName = BindingConfigurationNames[option];
			Binding binding = BasicHttpBindingFactory.CreateBinding(configurationName);

			var cf = new ChannelFactory<IArchiveAssistant>(binding);

			// Set impersonation level
			if (IsWindowsAuthentication(option))
				cf.Credentials.Windows.AllowedImpersonationLevel = TokenImpersonationLevel.Impersonation;

			Trace.WriteLine(string.Format("Created WCF client channel factory.", option), traceCat);

			return cf;
		}

		/// <summary>
		/// Whether the endpoint option setting uses any type of Windows authentication (e.g. NTLM or Kerberos)
		/// </summary>
		/// <param name="option"></param>
		/// <returns></returns>
		private static bool IsWindowsAuthentication(ServiceEndpointOption option) { return option == ServiceEndpointOption.WindowsHttp || option == ServiceEndpointOption.WindowsHttps; }

		/// <summary>
		/// Resolves service endpoint option from the server base address and whether Windows authentication (e.g. NTLM or Kerberos)
		/// is to be used.
		/// </summary>
		/// <param name="serverBaseUri">Server base URI.</param>
		/// <param name="useWindowsAuthentication">if set to <c>true</c> [use windows authentication].</param>
		/// <returns></returns>
		internal ServiceEndpointOption ResolveServiceEndpointOption(Uri serverBaseUri, bool useWindowsAuthentication)
		{
			var uriScheme = serverBaseUri.Scheme;

			if (uriScheme.Equals("http", StringComparison.OrdinalIgnoreCase))
			{
				if (!useWindowsAuthentication)
					return ServiceEndpointOption.AnonymousHttp;
				else
					return ServiceEndpointOption.WindowsHttp;
			}
			else if (uriScheme.Equals("https", StringComparison.OrdinalIgnoreCase))
			{
				if (!useWindowsAuthentication)
					return ServiceEndpointOption.AnonymousHttps;
				else
					return ServiceEndpointOption.WindowsHttps;
			}
			else
				throw new ApplicationException($"Unsupported URI scheme for server address: \"{uriScheme}\".");
		}

		/// <summary>
		/// Resolves the service endpoint option from the service endpoint address.
		/// </summary>
		/// <param name="serviceEndpointAddress">Service endpoint address.</param>
		/// <returns></returns>
		internal ServiceEndpointOption ResolveServiceEndpointOption(string serviceEndpointAddress)
		{
			// The match is by case-insensitive suffix. For example,
			// ".../ArchiveAssistantHttps.svc/Windows" resolves to WindowsHttps. A null address
			// throws NullReferenceException, and CreateClient does not wrap it.
			foreach (KeyValuePair<ServiceEndpointOption, string> kvp in ServiceRelativeAddresses)
				if (serviceEndpointAddress.EndsWith(kvp.Value, StringComparison.OrdinalIgnoreCase))
					return kvp.Key;

			throw new ApplicationException($"Service endpoint option could not be resolved for address: \"{serviceEndpointAddress}\".");
		}

		/// <summary>
		/// Initializes the client factory.
		/// </summary>
		/// <param name="archivingCoordinator">Archiving coordinator.</param>
		public void Initialize(ArchivingCoordinator archivingCoordinator) { ArchivingCoordinator = archivingCoordinator; }

		/// <summary>
		/// Resolves the service endpoint address to connect to.
		/// </summary>
		/// <param name="serverBaseAddress">Base address of the server.</param>
		/// <param name="useWindowsAuthentication">Whether to use Windows authentication (e.g. NTLM or Kerberos) on the service.</param>
		/// <returns></returns>
		public string ResolveServiceEndpointAddress(string serverBaseAddress, bool useWindowsAuthentication)
		{
			// Ensure the instance has not been disposed
			VerifyOpen();

			Uri baseAddress;
			string relativeAddress;

			// Parse failures (UriFormatException, ArgumentNullException) and unsupported schemes
			// are reported as ServerAddressInvalidException. Errors from
			// GetServiceVirtualDirectory below are not wrapped.
			try {
				// Determine relative service address from endpoint option
				baseAddress = new Uri(serverBaseAddress);
				var option = ResolveServiceEndpointOption(baseAddress, useWindowsAuthentication);
				relativeAddress = ServiceRelativeAddresses[option];
			} catch (Exception ex) { throw new ServerAddressInvalidException(serverBaseAddress, ex); }

			// Determine service virtual directory root
			var serviceVdir = GetServiceVirtualDirectory(baseAddress);

			// Determine and return service endpoint address
			var serviceEndpointAddress = new Uri(serviceVdir, relativeAddress);
			return serviceEndpointAddress.ToString();
		}

		/// <summary>
		/// Creates a new WCF client of type with the specified service endpoint address.
		/// </summary>
		/// <param name="serviceEndpointAddress">WCF service endpoint address.</param>
		/// <returns>
		/// WCF client instance with type corresponding to the endpoint configuration specified.
		/// </returns>
		public IClientWrapper CreateClient(string serviceEndpointAddress)
		{
			// Ensure the instance has not been disposed
			VerifyOpen();

			// Determine service endpoint option from service address
			var option = ResolveServiceEndpointOption(serviceEndpointAddress);

			// Get channel factory for service endpoint option
			var cf = GetChannelFactory(option);

			// Create WCF client channel
			Trace.WriteLine(string.Format(
				"Creating WCF Archive Assistant client channel to address: \"{0}\"...", serviceEndpointAddress), traceCat);
			var serviceEndpointAddressMsg = new EndpointAddress(serviceEndpointAddress);
			// The channel is returned in the Created state. WCF opens it on the first operation
			// call.
			var innerClient = cf.CreateChannel(serviceEndpointAddressMsg);
			var client = new WcfClientWrapperArchiveAssistant(innerClient, serviceEndpointAddress, option);
			Trace.WriteLine(string.Format("Created WCF client channel."), traceCat);

			// Return WCF client instance
			return client;
		}

		// Dispose infrastructure

		/// <summary>
		/// Disposes the client factory.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Disposes the client factory.
		/// </summary>
		/// <param name="disposing">Specifies whether this instance is disposing.</param>
		protected virtual void Dispose(bool disposing)
		{
			// Free all instance (managed and unmanaged) resources
			if (!isDisposed)
			{
				// The finalizer path leaves the channel factories alone, because they may already
				// have been finalized.
				if (disposing)
				{
					// Close can throw, for example on a faulted factory. Abort then releases that
					// factory, and the loop continues with the rest.
					lock (ChannelFactories)
					{
						// Close all channel factories
						foreach (var cf in ChannelFactories.Values)
							try {
								cf.Close();
							} catch { cf.Abort(); }
						// isDisposed is set inside the lock, so a waiting GetChannelFactory sees
						// it and throws instead of repopulating.
						ChannelFactories.Clear();

						// Note whether the instance has been disposed
						isDisposed = true;
					}
				} else
					isDisposed = true;
			}
		}

		/// <summary>
		/// Releases unmanaged resources and performs other cleanup operations before the <see cref="WcfClientFactoryArchiveAssistant" /> is reclaimed by garbage collection.
		/// </summary>
		~WcfClientFactoryArchiveAssistant() { Dispose(false); }
	}
}

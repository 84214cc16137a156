/*
 * Builds WCF client proxies for the ICheckVersion contract, picking one of four endpoint options
 * from the server URI scheme and a Windows authentication flag. ResolveServiceEndpointAddress
 * turns a server base address into a full endpoint address. CreateClient maps such an address back
 * to its option by suffix, takes or creates the cached ChannelFactory for that option, and wraps a
 * new channel in WcfClientWrapperCheckVersion. The factory cache is guarded by a lock on the
 * dictionary itself, and Dispose closes the cached factories so that later address, factory and
 * client calls throw ObjectDisposedException. Type setup registers a certificate check that defers
 * to WcfClientFactory's rule for which requests may ignore SSL errors.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.ServiceModel;
using System.Threading;
using BradaTro.Outlook.Addon.Core;
using BradaTro.Web.Services.Base;

namespace BradaTro.Outlook.Addon.WcfClient {
    public partial class WcfClientFactoryCheckVersion : IClientFactory, IDisposable {
        private const string traceCat = "Outlook.Addon.WcfClient.Factory.CheckVersion";
        /// <summary>
        /// Lazily filled cache with one channel factory per endpoint option, so clients for the
        /// same option share a factory. Every access locks on this dictionary, and Dispose empties
        /// it.
        /// </summary>
        internal readonly Dictionary<ServiceEndpointOption, ChannelFactory<ICheckVersion>> ChannelFactories = new Dictionary<ServiceEndpointOption, ChannelFactory<ICheckVersion>>();

        /// <summary>
        /// Maps each of the four options to the named binding configuration that
        /// BasicHttpBindingFactory.CreateBinding builds its binding from.
        /// </summary>
        internal static readonly Dictionary<ServiceEndpointOption, string> BindingConfigurationNames =
            new Dictionary<ServiceEndpointOption, string>{
                {ServiceEndpointOption.AnonymousHttp, "BasicHttpContextBinding_ICheckVersionAnonymousHttp"},
                {ServiceEndpointOption.AnonymousHttps, "BasicHttpContextBinding_ICheckVersionAnonymousHttps"},
                {ServiceEndpointOption.WindowsHttp, "BasicHttpContextBinding_ICheckVersionWindowsHttp"},
                {ServiceEndpointOption.WindowsHttps, "BasicHttpContextBinding_ICheckVersionWindowsHttps"}
            };

        
        /// <summary>
        /// Read once from settings when the type initializes. These relative addresses are appended
        /// to the service directory to build endpoint addresses, matched as suffixes to recover an
        /// option from an address, and checked by WcfClientFactory.IsServiceRequest.
        /// </summary>
        internal static readonly Dictionary<ServiceEndpointOption, String> ServiceRelativeAddresses =
            new Dictionary<ServiceEndpointOption, string>{
                {ServiceEndpointOption.AnonymousHttp, Properties.Settings.Default.ServiceAddress_AnonymousCheckVersionHttp},
                {ServiceEndpointOption.AnonymousHttps, Properties.Settings.Default.ServiceAddress_AnonymousCheckVersionHttps},
                {ServiceEndpointOption.WindowsHttp, Properties.Settings.Default.ServiceAddress_WindowsCheckVersionHttp},
                {ServiceEndpointOption.WindowsHttps, Properties.Settings.Default.ServiceAddress_WindowsCheckVersionHttps}
            };

        /// <summary>
        /// Set by either Dispose path and checked by VerifyOpen.
        /// </summary>
        private bool isDisposed;
        /// <summary>
        /// Runs once before the type is first used, so FindCustomConfig has run before any binding
        /// is created here. The callback joins the process-wide ServicePointManager delegate, so it
        /// also sees HTTPS requests that this factory did not make.
        /// </summary>
        static WcfClientFactoryCheckVersion() {
            BasicHttpBindingFactory.FindCustomConfig();

            ServicePointManager.ServerCertificateValidationCallback += ValidateServerCertificate;
        }

        /// <summary>
        /// Read from the Core settings on each access, so a changed value applies to the next
        /// certificate check.
        /// </summary>
        public static Boolean IgnoreSslPolicyErrors {
            get { return Core.Properties.Settings.Default.IgnoreSslPolicyErrors; }
        }

        public ArchivingCoordinator ArchivingCoordinator { get; protected set; }

        /// <summary>
        /// A certificate with no policy errors passes. With errors, it passes only when the ignore
        /// setting is on and the sender is an HttpWebRequest whose path ends with a service
        /// relative address. Using WcfClientFactory's members makes both factories apply one rule.
        /// </summary>
        internal static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) {
            return ((sslPolicyErrors == SslPolicyErrors.None) || (WcfClientFactory.IgnoreSslPolicyErrors && WcfClientFactory.IsServiceRequest(sender)));
        }

        /// <summary>
        /// Throws ObjectDisposedException named after the runtime type once isDisposed is set. The
        /// method is virtual, so derived classes can extend the check.
        /// </summary>
        protected virtual void VerifyOpen() {
            if (isDisposed) {
                throw new ObjectDisposedException(GetType().Name);
            }
        }

        /// <summary>
        /// Returns the cached factory for the option and creates it on first request. The
        /// check-and-add runs under the dictionary lock, so two threads asking for one option get a
        /// single factory. VerifyOpen runs inside the same lock, so nothing is added after Dispose
        /// has cleared the cache. The ref form of Monitor.Enter lets finally release the lock only
        /// when it was actually taken.
        /// </summary>
        internal ChannelFactory<ICheckVersion> GetChannelFactory(ServiceEndpointOption option) {
            ChannelFactory<ICheckVersion> factory;

            Boolean lockObtained = false;
            try {
                Monitor.Enter(ChannelFactories, ref lockObtained);

                VerifyOpen();

                if (!ChannelFactories.TryGetValue(option, out factory)) {
                    factory = InitializeChannelFactory(option);
                    ChannelFactories.Add(option, factory);
                }
            }
            finally {
                if (lockObtained) {
                    Monitor.Exit(ChannelFactories);
                }
            }

            return factory;
        }

        /// <summary>
        /// Builds the factory from the option's binding configuration without an address, because
        /// CreateClient supplies the address per channel. For both Windows options, the service is
        /// allowed to impersonate the caller's Windows identity.
        /// </summary>
        private static ChannelFactory<ICheckVersion> InitializeChannelFactory(ServiceEndpointOption option) {
            Trace.WriteLine(string.Format("Creating WCF client channel factory for option {0}...", option), traceCat);

            String bindingName = BindingConfigurationNames[option];
            var binding = BasicHttpBindingFactory.CreateBinding(bindingName);

            var factory = new ChannelFactory<ICheckVersion>(binding);

            if(IsWindowsAuthentication(option)) {
                factory.Credentials.Windows.AllowedImpersonationLevel = TokenImpersonationLevel.Impersonation;
            }

            Trace.WriteLine(string.Format("Created WCF client channel factory."), traceCat);

            return factory;
        }

        private static Boolean IsWindowsAuthentication(ServiceEndpointOption option) {
            return option == ServiceEndpointOption.WindowsHttp || option == ServiceEndpointOption.WindowsHttps;
        }

        /// <summary>
        /// The scheme is compared ignoring case. For example, https with the flag true gives
        /// WindowsHttps, and http with false gives AnonymousHttp. Any other scheme, such as ftp,
        /// throws ApplicationException.
        /// </summary>
        internal ServiceEndpointOption ResolveServiceEndpointOption(Uri serverBaseUri, Boolean useWindowsAuthentication) {
            var scheme = serverBaseUri.Scheme;
            if(scheme.Equals("http", StringComparison.OrdinalIgnoreCase)) {
                return (useWindowsAuthentication ? ServiceEndpointOption.WindowsHttp : ServiceEndpointOption.AnonymousHttp);
            }
            if (scheme.Equals("https", StringComparison.OrdinalIgnoreCase)) {
                return (useWindowsAuthentication ? ServiceEndpointOption.WindowsHttps : ServiceEndpointOption.AnonymousHttps);
            }

            throw new ApplicationException(String.Format("Unsupported URI scheme for server address: \"{0}\".", scheme));
        }

        /// <summary>
        /// Returns the first entry, in dictionary enumeration order, whose relative address ends
        /// the given address, ignoring case; with no match it throws ApplicationException. An
        /// address built by ResolveServiceEndpointAddress ends with the relative address chosen
        /// there, which is how CreateClient recovers the option.
        /// </summary>
        internal ServiceEndpointOption ResolveServiceEndpointOption(String serviceEndpointAddress) {
            foreach (var relativeAddresses in ServiceRelativeAddresses) {
                if (serviceEndpointAddress.EndsWith(relativeAddresses.Value, StringComparison.OrdinalIgnoreCase)) {
                    return relativeAddresses.Key;
                }
            }

            throw new ApplicationException(string.Format("Service endpoint option could not be resolved for address: \"{0}\".", serviceEndpointAddress));
        }

        /// <summary>
        /// Only stores the coordinator and does not check isDisposed.
        /// </summary>
        public void Initialize(ArchivingCoordinator archivingCoordinator) {
            ArchivingCoordinator = archivingCoordinator;
        }

        /// <summary>
        /// Any failure in parsing the base address, choosing an option or looking up its relative
        /// address is rethrown as ServerAddressInvalidException with the original as its cause.
        /// This covers a malformed URI or an unsupported scheme.
        /// </summary>
        public String ResolveServiceEndpointAddress(String serverBaseAddress, Boolean useWindowsAuthentication) {
            VerifyOpen();

            System.Uri serverUri;
            String relativeAddress;
            ServiceEndpointOption option;
            try {
                serverUri = new Uri(serverBaseAddress);
                option = ResolveServiceEndpointOption(serverUri, useWindowsAuthentication);
                relativeAddress = ServiceRelativeAddresses[option];
            }
            catch (Exception ex) {
                throw new ServerAddressInvalidException(serverBaseAddress, ex);
            }

            // Standard URI resolution applies: a relative address without a leading slash is
            // appended to a directory ending in a slash, and otherwise replaces its last path
            // segment.
            var serviceVirtualDirectory = GetServiceVirtualDirectory(serverUri);
            var serviceEndpointUri = new Uri(serviceVirtualDirectory, relativeAddress);

            return serviceEndpointUri.ToString();
        }

        /// <summary>
        /// If the address ends with no relative address, the lookup throws ApplicationException
        /// before any channel exists. Each call creates a new channel on the option's shared
        /// factory and wraps it with the address and option.
        /// </summary>
        public IClientWrapper CreateClient(String serviceEndpointAddress) {
            VerifyOpen();

            var option = ResolveServiceEndpointOption(serviceEndpointAddress);

            var factory = GetChannelFactory(option);

            Trace.WriteLine(String.Format("Creating WCF Archive Assistant Check Version client channel to address: \"{0}\"...", serviceEndpointAddress), traceCat);
            
            var endpointAddress = new EndpointAddress(serviceEndpointAddress);

            var proxy = factory.CreateChannel(endpointAddress);

            var client = new WcfClientWrapperCheckVersion(proxy, serviceEndpointAddress, option);

            Trace.WriteLine(String.Format("Created WCF client channel."), traceCat);

            return client;
        }

        /// <summary>
        /// Finalization is suppressed because the cached factories have already been released here.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// On explicit disposal, each cached factory is closed, and one whose Close throws is
        /// aborted, so one failure does not stop the rest. The cache is then cleared and the flag
        /// set, all under the lock GetChannelFactory takes. From the finalizer, only the flag is
        /// set and the managed factories are left alone. Repeat calls do nothing.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "HttpContextChannelFactory doesn't support using block")]
        [SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly", Justification = "No traditional IDisposable dispose pattern")]
        protected virtual void Dispose(Boolean disposing) {
            if (!isDisposed) {
                if (disposing) {
                    Boolean lockObtained = false;
                    try {
                        Monitor.Enter(ChannelFactories, ref lockObtained);

                        foreach (var factory in ChannelFactories.Values) {
                            try {
                                factory.Close();
                            }
                            catch {
                                factory.Abort();
                            }
                        }
                        ChannelFactories.Clear();

                        isDisposed = true;
                    }
                    finally {
                        if (lockObtained) {
                            Monitor.Exit(ChannelFactories);
                        }
                    }
                }
                else {
                    isDisposed = true;
                }
            }
        }

        /// <summary>
        /// Runs only when Dispose was never called, since Dispose suppresses finalization.
        /// </summary>
        ~WcfClientFactoryCheckVersion() {
            Dispose(false);
        }
    }
}

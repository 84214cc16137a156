using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Security.Principal;
using BradaTro.GARMETIX.Agent.Core;
using BradaTro.GARMETIX.Agent.Properties;

namespace BradaTro.GARMETIX.Agent.WcfClient
{
    /// <summary>
    /// Provides methods to create new and reuse existing channel factories of type 
    /// <see cref="ChannelFactory{FileArchiveAssistant}"/>.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Instances of the <see cref="ChannelFactory{FileArchiveAssistant}"/> class are used by
    /// WCF clients to create and initialize the service client channels they use to communicate 
    /// with WCF services. Depending on client configuration, channel factory initialization may
    /// involve retrieval and processing of service metadata and can be a relatively slow and
    /// bandwidth-inefficient task. Therefore, channel factories are usually stored and reused
    /// by WCF clients if possible, as long as a proper cache invalidation (i.e. channel factory
    /// renewal) mechanism is in place along the lines of MSDN guidelines.
    /// </para>
    /// <para>
    /// Support for multiple service endpoint types (i.e. anonymous http and https, as well as
    /// Windows authentication-enabled http and https) is provided through
    /// servers offered over available Internet or intranet infrastructure. It is assumed that
    /// each server exposes one or more endpoints pertaining to the FileArchiveAssistant
    /// service contract. Each endpoint is expected to have a distinct name (address) among all
    /// the FileArchiveAssistant endpoints provided by that server. This uniqueness constraint
    /// pertains to versioning of endpoints (e.g. v1, v2, etc.) as well. Once the uniqueness of
    /// endpoint names permits, it is possible to maintain almost indefinite versioning of
    /// FileArchiveAssistant endpoints where interaction with different clients can be
    /// performed seamelessly.
    /// </para>
    /// </remarks>
    public partial class WcfClientFactory<T> : IClientFactory<T>, IDisposable
    {
        #region Class Constants

        /// <summary>
        /// WCF client factory tracing category.
        /// </summary>
        private const string traceCat = "WcfClientFactory";

        /// <summary>
        /// A mapping between each <see cref="ServiceEndpointOption"/> value and the corresponding
        /// name of the <see cref="BasicHttpBinding"/> instance configured to that
        /// option.
        /// </summary>
        internal static readonly Dictionary<ServiceEndpointOption, string> BindingConfigurationNames = 
            new Dictionary<ServiceEndpointOption, string>
            {
                { 
                    ServiceEndpointOption.AnonymousHttp, "BasicHttpContextBinding_IFileArchiveAssistantAnonymousHttp"
                },
                { 
                    ServiceEndpointOption.AnonymousHttps, "BasicHttpContextBinding_IFileArchiveAssistantAnonymousHttps"
                },
                { 
                    ServiceEndpointOption.WindowsHttp, "BasicHttpContextBinding_IFileArchiveAssistantWindowsHttp"
                },
                { 
                    ServiceEndpointOption.WindowsHttps, "BasicHttpContextBinding_IFileArchiveAssistantWindowsHttps"
                }
            };

        /// <summary>
        /// A mapping between each <see cref="ServiceEndpointOption"/> and its corresponding
        /// relative FileArchiveAssistant service address.
        /// </summary>
        internal static readonly Dictionary<ServiceEndpointOption, string> ServiceRelativeAddresses =
            new Dictionary<ServiceEndpointOption, string>();

        #endregion

        #region Static Constructor

        /// <summary>
        /// Runs once per closed generic type, so each T gets its own ServiceRelativeAddresses
        /// table. A missing settings property for any enum value makes the indexer return null, the
        /// following member access throws, and the type becomes unusable for that T.
        /// </summary>
        static WcfClientFactory()
        {
            string serviceTypeName = typeof(T).Name;
            foreach (ServiceEndpointOption endpointOption in Enum.GetValues(typeof(ServiceEndpointOption)))
            {
                // The key joins the contract type name and the option name. For T named IFoo and
                // AnonymousHttps, the property read is "ServiceAddress_IFooAnonymousHttps". Only
                // the DefaultValue is used, so values changed in user or application settings at
                // run time are not picked up here.
                ServiceRelativeAddresses.Add(endpointOption,
                        Properties.Settings.Default.Properties[
                            String.Format("ServiceAddress_{0}{1}", serviceTypeName, endpointOption.ToString())]
                            .DefaultValue.ToString());
            }
        }

        #endregion

        #region Instance Fields

        /// <summary>
        /// A cache of <see cref="ChannelFactory{FileArchiveAssistant}"/> 
        /// instances.
        /// </summary>
        internal readonly Dictionary<ServiceEndpointOption, ChannelFactory<T>> ChannelFactories = 
            new Dictionary<ServiceEndpointOption, ChannelFactory<T>>();

        /// <summary>
        /// A value identiying whether this instance has been disposed.
        /// </summary>
        private bool isDisposed;

        #endregion

        #region Construction and Finalization

        /// <summary>
        /// Creates a new instance of <see cref="WcfClientFactory{T}"/>.
        /// </summary>
        public WcfClientFactory()
        {
        }

        #endregion

        #region Instance Methods

        /// <summary>
        /// Raises an exception if this instance has been disposed.
        /// </summary>
        protected virtual void VerifyOpen()
        {
            if (isDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
        }

        /// <summary>
        /// Retrieves a shared <see cref="ChannelFactory{FileArchiveAssistant}"/>
        /// instance for the specified service endpoint option.
        /// </summary>
        /// <param name="option">The <see cref="ServiceEndpointOption"/>
        /// value to retrieve the channel factory for.</param>
        /// <returns>The requested <see cref="ChannelFactory{FileArchiveAssistant}"/>
        /// instance.</returns>
        /// <exception cref="ApplicationException">A channel factory could not be
        /// retrieved or created.</exception>
        internal ChannelFactory<T> GetChannelFactory(ServiceEndpointOption option)
        {
            ChannelFactory<T> channelFactory;
            // The lock covers both the lookup and the creation, so two threads asking for the same
            // option never create two factories. VerifyOpen runs inside the lock so that a
            // concurrent Reset or Dispose cannot interleave between the check and the insert.
            lock (ChannelFactories)
            {
                VerifyOpen();
                if (!ChannelFactories.TryGetValue(option, out channelFactory))
                {
                    // The factory is created while the lock is held, so creation for one option
                    // blocks callers of every other option until it finishes.
                    channelFactory = InitializeChannelFactory(option);
                    ChannelFactories.Add(option, channelFactory);
                }
            }
            return channelFactory;
        }

        #region Static Methods - Private

        /// <summary>
        /// Creates a new instance of <see cref="ChannelFactory{FileArchiveAssistant}"/>
        /// for initialization of the specified service endpoint option.
        /// </summary>
        /// <param name="option">The <see cref="ServiceEndpointOption"/> value to initialize
        /// the channel factory for.</param>
        /// <returns>The new <see cref="ChannelFactory{FileArchiveAssistant}"/> instance.</returns>
        /// <exception cref="ApplicationException">A valid channel factory could not be
        /// created to pertain to <paramref name="option"/>.</exception>
        private static ChannelFactory<T> InitializeChannelFactory(
            ServiceEndpointOption option)
        {
            System.Diagnostics.Trace.WriteLine(
                String.Format("Creating WCF client channel factory for option {0}...", option), traceCat);

            string bindingConfigurationName = BindingConfigurationNames[option];
            // The configuration name must exist as a basicHttpBinding entry in the client
            // configuration. Otherwise the BasicHttpBinding constructor throws, and
            // GetChannelFactory caches nothing for that option.
            Binding binding = new BasicHttpBinding(bindingConfigurationName);

            // No address is given here. Each channel gets its address in CreateClient, so one
            // factory per option serves every server.
            ChannelFactory<T> factory = new ChannelFactory<T>(binding);

            // update the Operation Description to force larger than default messages
            DataContractSerializerOperationBehavior operationBehavior;
            // The contract operations are adjusted before the factory is opened. Behaviors changed
            // after the first channel is created would not take effect.
            foreach (OperationDescription operation in factory.Endpoint.Contract.Operations)
            {
                operationBehavior = operation.Behaviors.Find<DataContractSerializerOperationBehavior>()
                                    as DataContractSerializerOperationBehavior;
                if (operationBehavior != null)
                {
                    // Lifts the serializer's object-graph limit to the maximum for every
                    // operation, so large archive payloads are not rejected on the client side.
                    // Operations without this behavior are left as they are.
                    operationBehavior.MaxItemsInObjectGraph = int.MaxValue;
                }
            }

            // Impersonation is granted only for the Windows options, so anonymous endpoints never
            // receive the caller's impersonation token.
            if (IsWindowsAuthentication(option))
            {
                factory.Credentials.Windows.AllowedImpersonationLevel =
                    TokenImpersonationLevel.Impersonation;
            }

            System.Diagnostics.Trace.WriteLine(
                String.Format("Created WCF client channel factory."), traceCat);
            return factory;
        }

        /// <summary>
        /// Determines whether the specified service endpoint option
        /// pertains to a type having Windows authentication enabled.
        /// </summary>
        /// <param name="option">The <see cref="ServiceEndpointOption"/> value to test.</param>
        /// <returns>True if <paramref name="option"/> pertains to a Windows
        /// authentication-enabled service endpoint type; false if the specified option
        /// pertains to a type having anonymous authentication enabled.</returns>
        private static bool IsWindowsAuthentication(ServiceEndpointOption option)
        {
            switch (option)
            {
                case ServiceEndpointOption.WindowsHttp:
                case ServiceEndpointOption.WindowsHttps:
                    return true;
                default:
                    return false;
            }
        }

        #endregion

        #region Service Endpoint Resolution

        /// <summary>
        /// Resolves the specified server base address into a valid service endpoint option.
        /// </summary>
        /// <param name="serverBaseUri">The server base address to resolve.</param>
        /// <param name="useWindowsAuthentication">True if the service endpoint option
        /// must have Windows authentication enabled; otherwise, false.</param>
        /// <returns>The <see cref="ServiceEndpointOption"/> corresponding to the specified
        /// server base address and Windows authentication specification.</returns>
        /// <exception cref="ApplicationException"><paramref name="serverBaseUri"/>
        /// does not correspond to a valid service endpoint option.</exception>
        internal ServiceEndpointOption ResolveServiceEndpointOption(
            Uri serverBaseUri, bool useWindowsAuthentication)
        {
            string scheme = serverBaseUri.Scheme;
            if (scheme.Equals("http", StringComparison.OrdinalIgnoreCase))
            {
                if (!useWindowsAuthentication)
                {
                    return ServiceEndpointOption.AnonymousHttp;
                }
                else
                {
                    return ServiceEndpointOption.WindowsHttp;
                }
            }
            else if (scheme.Equals("https", StringComparison.OrdinalIgnoreCase))
            {
                if (!useWindowsAuthentication)
                {
                    return ServiceEndpointOption.AnonymousHttps;
                }
                else
                {
                    return ServiceEndpointOption.WindowsHttps;
                }
            }
            // Any scheme other than http or https, for example ftp or file, ends here.
            throw new ApplicationException(
                String.Format("Unsupported URI scheme for server address: \"{0}\".", scheme));
        }

        /// <summary>
        /// Resolves the specified service endpoint address into the corresponding option.
        /// </summary>
        /// <returns>The <see cref="ServiceEndpointOption"/> value matching the specified
        /// endpoint address.</returns>
        /// <exception cref="ApplicationException"><paramref name="serviceEndpointAddress"/>
        /// does not pertain to a valid service endpoint option.</exception>
        internal ServiceEndpointOption ResolveServiceEndpointOption(string serviceEndpointAddress)
        {
            // The first suffix match wins, in dictionary enumeration order. If one relative
            // address is a suffix of another, the shorter one can shadow the longer, so configured
            // relative addresses must be distinct and none may end with another.
            foreach (KeyValuePair<ServiceEndpointOption, string> pair in ServiceRelativeAddresses)
            {
                // Matching is by suffix only, ignoring case, so the server part of the address
                // plays no role in choosing the option. An address whose scheme disagrees with the
                // matched option still gets that option's binding.
                if (serviceEndpointAddress.EndsWith(
                    pair.Value, StringComparison.OrdinalIgnoreCase))
                {
                    return pair.Key;
                }
            }
            throw new ApplicationException(
                String.Format("Service endpoint option could not be resolved for address: \"{0}\".", 
                    serviceEndpointAddress));
        }

        /// <summary>
        /// Resolves the specifed base address into a valid FileArchiveAssistant service endpoint
        /// address matching the child type of the specified proxy.
        /// </summary>
        /// <param name="serverBaseAddress">The server base address to use in
        /// computing the resolved service endpoint address.</param>
        /// <param name="useWindowsAuthentication">True if the service endpoint option
        /// to use must have Windows authentication enabled; false if the service endpoint
        /// option to use must have Windows authentication disabled.</param>
        /// <returns>A valid FileArchiveAssistant service endpoint address matching the child
        /// type of the specified service endpoint proxy.</returns>
        /// <exception cref="GARMETIXAgentException">
        /// <paramref name="serverBaseAddress"/> could not be resolved.
        /// </exception>
        public string ResolveServiceEndpointAddress(string serverBaseAddress, 
                bool useWindowsAuthentication)
        {
            VerifyOpen();

            Uri serverBaseUri;
            string relativeAddress;
            ServiceEndpointOption serviceEndpointOption;
            // Failures from URI parsing, scheme resolution and the relative-address lookup are all
            // reported as one ServerAddressInvalidException. A null or blank address gets no
            // suffix in the message; otherwise the address is appended in parentheses.
            try
            {
                serverBaseUri = new Uri(serverBaseAddress);

                serviceEndpointOption = 
                    ResolveServiceEndpointOption(serverBaseUri, useWindowsAuthentication);

                relativeAddress = ServiceRelativeAddresses[serviceEndpointOption];
            }
            catch (Exception e)
            {
                throw new GARMETIXAgentException(GARMETIXAgentErrorCode.ServerAddressInvalidException, e, 
                    String.IsNullOrWhiteSpace(serverBaseAddress) ? 
                        string.Empty : String.Format(" ({0})", serverBaseAddress));
            }

            // The relative address is resolved against the virtual directory rather than the raw
            // base URI. Under Uri combination rules, a base without a trailing slash would
            // otherwise drop its last path segment.
            Uri serviceVirtualDirectory = GetServiceVirtualDirectory(serverBaseUri);
            Uri serviceEndpointUri = new Uri(serviceVirtualDirectory, relativeAddress);
            return serviceEndpointUri.ToString();
        }

        #endregion

        /// <summary>
        /// Creates a new client proxy of the specified child type.
        /// </summary>
        /// <param name="serviceEndpointAddress">The full address (url) of the service endpoint 
        /// to create the client proxy for.</param>
        /// <returns>A client proxy of the specified child type <typeparamref name="T"/>
        /// connected to the specified endpoint address.</returns>
        /// <exception cref="ApplicationException"><paramref name="serviceEndpointAddress"/>
        /// does not pertain to a valid service endpoint option.</exception>
        public T CreateClient(string serviceEndpointAddress)
        {
            VerifyOpen();

            // The option is inferred from the full address suffix, so the address must end with
            // one of the configured relative addresses. ResolveServiceEndpointAddress produces
            // such addresses.
            ServiceEndpointOption option = ResolveServiceEndpointOption(serviceEndpointAddress);

            ChannelFactory<T> channelFactory = GetChannelFactory(option);
            
            System.Diagnostics.Trace.WriteLine(
                String.Format("Creating WCF client channel to address: \"{0}\"...",
                    serviceEndpointAddress), traceCat);

            EndpointAddress endpointAddress = new EndpointAddress(serviceEndpointAddress);

            // Every call returns a new channel. The factory stays cached and shared, and the
            // caller owns closing the returned channel.
            T channel = channelFactory.CreateChannel(endpointAddress);

            System.Diagnostics.Trace.WriteLine(
                String.Format("Created WCF client channel."), traceCat);
            return channel;
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Releases all managed/unmanaged resources of this instance. 
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the managed/unmanaged resources used by this instance.
        /// </summary>
        /// <param name="disposing">True if managed resources are to be disposed.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls, and a finalizer run after disposal, do
            // nothing.
            if (!isDisposed)
            {
                if (disposing)
                {
                    // Cached factories are closed only on an explicit Dispose. The finalizer path
                    // must not touch other managed objects, so it only sets the flag.
                    Reset();
                    isDisposed = true;
                }
                else
                {
                    isDisposed = true;
                }
            }
        }

        #endregion

        #region Finalization

        /// <summary>
        /// Releases the unmanaged resources used by this instance.
        /// </summary>
        ~WcfClientFactory()
        {
            Dispose(false);
        }

        #endregion

        #region IChannelFactoryCache Methods        

        /// <summary>
        /// Resets the cache.
        /// </summary>
        public void Reset()
        {
            // The same lock as GetChannelFactory, so no factory can be added while the cache is
            // being emptied.
            lock (ChannelFactories)
            {
                foreach (ChannelFactory<T> channelFactory in ChannelFactories.Values)
                {
                    try
                    {
                        // A failed graceful Close falls back to Abort, so one faulted factory
                        // cannot stop the rest from being released. The exception from Close is
                        // swallowed.
                        channelFactory.Close();
                    }
                    catch
                    {
                        channelFactory.Abort();
                    }
                }
                // After Reset, the next request for an option builds a fresh factory. This is how
                // a stale factory is renewed.
                ChannelFactories.Clear();
            }
        }

        #endregion
    }
}

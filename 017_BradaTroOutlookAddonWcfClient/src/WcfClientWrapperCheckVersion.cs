using System;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using BradaTro.Outlook.Addon.Core;
using BradaTro.Web.Services.Base;

namespace BradaTro.Outlook.Addon.WcfClient
{
	/// <summary>
	/// Wraps one ICheckVersion channel. It translates WCF failures into the add-in's exception
	/// types and closes or aborts the channel on Dispose.
	/// </summary>
	public class WcfClientWrapperCheckVersion : IClientWrapperCheckVersion
	{
		// Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="WcfClientWrapperCheckVersion"/> class from the specified <see cref="ICheckVersion"/> instance.
		/// </summary>
		/// <param name="innerClient"><see cref="ICheckVersion"/> client instance.</param>
		/// <param name="serviceEndpointAddress">WCF service endpoint address.</param>
		/// <param name="serviceEndpointOption">WCF service endpoint option.</param>
		internal WcfClientWrapperCheckVersion(ICheckVersion innerClient, string serviceEndpointAddress, ServiceEndpointOption serviceEndpointOption)
		{
			InnerClient = innerClient;
			ServiceEndpointAddress = serviceEndpointAddress;
			ServiceEndpointOption = serviceEndpointOption;
		}

		// Properties

		protected const string traceCat = "Outlook.Addon.WcfClient.Wrapper.CheckVersion";
		protected bool isDisposed;

		/// <summary>
		/// Gets the WCF service endpoint address.
		/// </summary>
		public string ServiceEndpointAddress { get; private set; }

		/// <summary>
		/// Gets the WCF service endpoint option.
		/// </summary>
		public ServiceEndpointOption ServiceEndpointOption { get; private set; }

		/// <summary>
		/// Determines whether the client wrapper is usable.
		/// </summary>
		/// <returns>
		/// <c>True</c> if the client wrapper is usable; otherwise, <c>false</c>.
		/// </returns>
		public bool IsUsable
		{
			get
			{
				if (isDisposed)
					return false;

				// This relies on the inner client also implementing ICommunicationObject, as WCF
				// channel proxies do. Otherwise InnerChannel is null.
				var state = InnerChannel.State;
				// Faulted, Closing and Closed channels cannot be reused, so the caller needs a new
				// client.
				return state == CommunicationState.Created ||
					state == CommunicationState.Opened;
			}
		}

		/// <summary>
		/// Gets the time the client wrapper was last used to invoke a service operation.
		/// </summary>
		public DateTime LastAccessTime { get; private set; }

		/// <summary>
		/// Sets the last access time to the current time.
		/// </summary>
		protected virtual void UpdateAccessTime() { LastAccessTime = DateTime.Now; }

		/// <summary>
		/// Transforms the exception.
		/// </summary>
		/// <param name="exception">Exception.</param>
		internal void TransformException(Exception exception)
		{
			// ServiceConnectException pertains specifically to the inability of the client to locate
			// the server endpoint.
			if (exception is EndpointNotFoundException)
				throw new ServiceConnectException(ServiceEndpointAddress, exception);

			// Transform exception: ServerTooBusyException
			if (exception is ServerTooBusyException)
				throw new ServerUnavailableException(exception);

			// Transform exception: HttpWebResponse with 503 (Service Unavailable) status code.
			var webException = exception?.InnerException as WebException;
			// This inner-WebException check applies to any exception type, so it runs before the
			// type checks below. A 503 or 500 response therefore wins over the security mappings.
			if (webException?.Response is HttpWebResponse httpWebResponse)
			{
				if (httpWebResponse.StatusCode == HttpStatusCode.ServiceUnavailable)
					throw new ServerUnavailableException(exception);
				else if (httpWebResponse.StatusCode == HttpStatusCode.InternalServerError)
					throw new ServerInternalException(exception);
			}

			// Transform exception: MessageSecurityException with 401(Unauthorized) status code.
			if (exception is System.ServiceModel.Security.MessageSecurityException msgSecEx)
			{
				webException = msgSecEx.InnerException as WebException;
				// Any ProtocolError status is treated as an authorization failure here, not only
				// 401.
				if (webException != null && webException.Status == WebExceptionStatus.ProtocolError)
					throw new ServiceAuthorizationException(ServiceEndpointAddress, exception);
			}

			// Transform exception: SecurityNegotiationException (e.g. (403)Forbidden on "trust acquisition", not the service operation)
			if (exception is System.ServiceModel.Security.SecurityNegotiationException secNegotEx)
			{
				webException = secNegotEx.InnerException as WebException;
				// Only TrustFailure maps here. Other negotiation failures fall through to
				// ServiceCommunicationException.
				if (webException != null && webException.Status == WebExceptionStatus.TrustFailure)
					throw new ServerCertificateValidationException(exception);
			}

			// Transform exception: TimeoutException
			if (exception is TimeoutException)
				throw new ServiceTimeoutException(exception);

			// Transform exception: FaultException
			if (exception is FaultException faultEx)
			{
				var faultCode = faultEx.Code;
				// A fault without a code uses the constructor that takes no code name.
				if (faultCode != null)
					throw new ServiceFaultException(faultCode.Name, faultEx);
				else
					throw new ServiceFaultException(faultEx);
			}

			// Transform exception: CommunicationException
			throw new ServiceCommunicationException(exception);
		}

		// Fields

		/// <summary>
		/// Inner <see cref="ICheckVersion"/> client instance.
		/// </summary>
		protected ICheckVersion InnerClient { get; private set; }

		/// <summary>
		/// Inner communication object.
		/// </summary>
		protected ICommunicationObject InnerChannel
		{
			get { return (InnerClient as ICommunicationObject); }
		}

		// Methods

		/// <summary>
		/// Invokes a service operation.
		/// </summary>
		/// <param name="operationName">Operation name (for diagnostic purposes only).</param>
		/// <param name="action">&gt; expression invoking service operation.</param>
		protected void InvokeServiceOperation(string operationName, Action action)
		{
			// The Action is adapted to a Func so that both overloads share one trace, translation
			// and timing path.
			InvokeServiceOperation(operationName, () => { action(); return true; });
		}

		/// <summary>
		/// Invokes a service operation.
		/// </summary>
		/// <typeparam name="TResult">Type of the returned value.</typeparam>
		/// <param name="operationName">Operation name (for diagnostic purposes only).</param>
		/// <param name="function">&gt; expression invoking service operation and returning a result.</param>
		/// <returns>
		/// Value returned from the <paramref name="function" />.
		/// </returns>
		protected TResult InvokeServiceOperation<TResult>(string operationName, Func<TResult> function)
		{
			// Verify the client is open
			VerifyOpen();

			// Invoke WCF service operation
			try
			{
				Trace.WriteLine(">> " + operationName, traceCat);
				return function();
			}
			catch (Exception ex)
			{
				// TransformException throws on every path, so callers receive the translated
				// exception, not ex.
				TransformException(ex);
				throw;
			}
			finally
			{
				Trace.WriteLine("<< " + operationName, traceCat);
				// The access time is updated on failure too.
				UpdateAccessTime();
			}
		}

		/// <summary>
		/// Verifies the client wrapper is open.
		/// </summary>
		protected virtual void VerifyOpen()
		{
			if (isDisposed)
				throw new ObjectDisposedException(GetType().Name);
		}

		// Dispose infrastructure

		/// <summary>
		/// Closes the inner client.
		/// </summary>
		private void CloseInner()
		{
			// Dispose inner client
			var innerCommObj = InnerChannel;
			var closed = false;
			try {
				switch (innerCommObj.State) {
					case CommunicationState.Closed:
						closed = true;
						break;
					// A faulted channel is never closed. closed stays false, so the finally block
					// aborts it.
					case CommunicationState.Faulted:
						// Faulted objects cannot be cleanly Close()d
						break;
					default:
						Trace.WriteLine("Closing WCF client...", traceCat);
						innerCommObj.Close();
						closed = true;
						Trace.WriteLine("Closed WCF client.", traceCat);
						break;
				}
			}
			catch (Exception ex)
			{
				// After a failed Close, closed is still false, and Abort runs in the finally
				// block.
				Trace.WriteLine("Error closing WCF client." + Environment.NewLine + ex, traceCat);
			}
			finally
			{
				if (!closed) {
					Trace.WriteLine("Aborting WCF client...", traceCat);
					innerCommObj.Abort();
					Trace.WriteLine("Aborted WCF client.", traceCat);
				}
			}
		}

		/// <summary>
		/// Disposes the client wrapper.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Disposes the client wrapper.
		/// </summary>
		/// <param name="disposing">Specifies whether this instance is disposing.</param>
		protected virtual void Dispose(bool disposing)
		{
			// Only an explicit Dispose touches the channel. The finalizer just marks the wrapper
			// disposed.
			if (!isDisposed)
			{
				// Free all instance (managed and unmanaged) resources
				if (disposing)
					CloseInner();

				// Note whether the instance has been disposed
				isDisposed = true;
			}
		}

		/// <summary>
		/// Releases unmanaged resources and performs other cleanup operations before the <see cref="WcfClientWrapperCheckVersion" /> is reclaimed by garbage collection.
		/// </summary>
		~WcfClientWrapperCheckVersion() { Dispose(false); }

		// Method implementation

		/// <summary>
		/// Returns the version number of the service.
		/// </summary>
		/// <returns>Version number.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetVersionNumber()
		{
			// NoInlining keeps GetCurrentMethod reporting "GetVersionNumber" rather than a caller
			// that inlined it.
			var operationName = MethodBase.GetCurrentMethod().Name;

			return InvokeServiceOperation(operationName, () => InnerClient.GetVersionNumber());
		}
	}

}

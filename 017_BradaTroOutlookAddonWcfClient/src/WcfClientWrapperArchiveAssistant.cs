/*
 * Wraps an archive-assistant client so every service call follows one path: check the wrapper is
 * not disposed, trace entry, run the inner call, turn any exception into one of the add-on's own
 * exception types, then trace exit and record the access time. Each public operation reads its own
 * method name by reflection and hands a lambda over the inner client to InvokeServiceOperation.
 * IsUsable and LastAccessTime expose state an owner can inspect. Dispose closes the inner channel,
 * falling back to Abort, and marks the wrapper disposed so later calls fail in VerifyOpen.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Runtime.CompilerServices;
using Common = BradaTro.Outlook.Addon.Core;
using BradaTro.Outlook.Addon.Core;
using BradaTro.Web.Services.Base;
using System.ServiceModel;
using System.ServiceModel.Security;

namespace BradaTro.Outlook.Addon.WcfClient
{
    /// <summary>
    /// A WCF client wrapper for the archive assistant service.
    /// </summary>
    public class WcfClientWrapperArchiveAssistant : IClientWrapperArchiveAssistant, IArchiveAssistant
    {
        // Diagnostics category: used for trace messages.
        protected const string traceCat = "Outlook.Addon.WcfClient.Wrapper.ArchiveAssistant";

        // Indicates whether the client has been disposed.
        protected bool isDisposed;

        /// <summary>
        /// Gets whether the client is usable; that is, not disposed and without faulted channel state.
        /// </summary>
        public bool IsUsable
        {
            get
            {
                if (isDisposed)
                {
                    return false;
                }

                // InnerChannel is InnerClient cast with "as", so this assumes the inner client
                // implements ICommunicationObject; otherwise InnerChannel is null and reading
                // State throws.
                CommunicationState innerChannelState = InnerChannel.State;
                // Only Created and Opened count as usable; Opening, Closing, Closed and Faulted
                // all return false.
                return innerChannelState == CommunicationState.Created || innerChannelState == CommunicationState.Opened;
            }
        }

        /// <summary>
        /// Gets the last DateTime this client was accessed.
        /// </summary>
        public DateTime LastAccessTime { get; private set; }

        /// <summary>
        /// Marks the client object as accessed.
        /// </summary>
        protected virtual void UpdateAccessTime()
        {
            // Called from the finally block of InvokeServiceOperation, so the time moves forward
            // after failed calls as well as successful ones; it is local time, not UTC.
            LastAccessTime = DateTime.Now;
        }

        /// <summary>
        /// Never returns normally: every path throws. Checks run in a fixed order and the first
        /// match wins, so the original exception ends up as the inner exception of the translated
        /// one.
        /// </summary>
        internal void TransformException(Exception exception)
        {
            switch (exception)
            {
                case EndpointNotFoundException _endpointNotFoundException:
                    // The endpoint address is passed along so the message can say which service
                    // could not be reached.
                    throw new ServiceConnectException(ServiceEndpointAddress, exception);

                case ServerTooBusyException _serverTooBusyException:
                    throw new ServerUnavailableException(exception);
            }

            {
                // This looks at the inner exception of any exception type. Because it runs before
                // the timeout and fault checks, a TimeoutException wrapping a WebException with
                // status 500 becomes ServerInternalException, not ServiceTimeoutException. A null
                // exception skips every check and reaches the last line.
                if (exception?.InnerException is WebException _webException)
                {
                    if (_webException.Response is HttpWebResponse _httpWebResponse)
                    {
                        if (_httpWebResponse.StatusCode == HttpStatusCode.ServiceUnavailable)
                        {
                            throw new ServerUnavailableException(exception);
                        }

                        // Other HTTP status codes, such as 401 or 404, fall through to the later
                        // checks.
                        if (_httpWebResponse.StatusCode == HttpStatusCode.InternalServerError)
                        {
                            throw new ServerInternalException(exception);
                        }
                    }
                }
            }

            {
                if (exception is MessageSecurityException _messageSecurityException)
                {
                    if (_messageSecurityException.InnerException is WebException _webException)
                    {
                        // A protocol error under a message-security failure is reported as an
                        // authorization problem for this endpoint address.
                        if (_webException.Status == WebExceptionStatus.ProtocolError)
                        {
                            throw new ServiceAuthorizationException(ServiceEndpointAddress, exception);
                        }
                    }
                }
            }

            {
                if (exception is SecurityNegotiationException _securityNegotiationException)
                {
                    if (_securityNegotiationException.InnerException is WebException _webException)
                    {
                        // TrustFailure means the TLS certificate of the server was not accepted,
                        // so it gets its own exception type.
                        if (_webException.Status == WebExceptionStatus.TrustFailure)
                        {
                            throw new ServerCertificateValidationException(exception);
                        }
                    }
                }
            }

            switch (exception)
            {
                case TimeoutException _timeoutException:
                    throw new ServiceTimeoutException(exception);
            }

            {
                // The type pattern also matches generic FaultException<T> instances, because they
                // derive from FaultException.
                if (exception is FaultException _faultException)
                {
                    if (_faultException.Code != null)
                    {
                        // When the fault carries a code, its name is passed along; otherwise the
                        // fault is wrapped without one.
                        throw new ServiceFaultException(_faultException.Code.Name, _faultException);
                    }

                    throw new ServiceFaultException(_faultException);
                }
            }

            // Anything not matched above, including non-WCF exceptions thrown by the inner client,
            // becomes ServiceCommunicationException.
            throw new ServiceCommunicationException(exception);
        }

        /// <summary>
        /// No argument is checked here. The endpoint address is used only in exception construction
        /// and the read-only property; the option is only stored and exposed.
        /// </summary>
        internal WcfClientWrapperArchiveAssistant(IArchiveAssistant innerClient, string serviceEndpointAddress, ServiceEndpointOption serviceEndpointOption)
        {
            InnerClient = innerClient;
            ServiceEndpointAddress = serviceEndpointAddress;
            ServiceEndpointOption = serviceEndpointOption;
        }

        /// <summary>
        /// Gets the inner WCF client instance.
        /// </summary>
        protected IArchiveAssistant InnerClient { get; private set; }

        /// <summary>
        /// Gets the inner WCF client instance as a communication object.
        /// </summary>
        protected ICommunicationObject InnerChannel => InnerClient as ICommunicationObject;

        #region Service operation invocation

        // Invokes the specified service operation; translates exceptions appropriately.
        //
        // operationName: A string used for diagnostics.
        // action: The service action to invoke.
        protected void InvokeServiceOperation(string operationName, Action action)
        {
            // Sends the void action through the generic overload so both share one tracing and
            // exception path; the returned value is discarded.
            InvokeServiceOperation(operationName, action.ReturnTrue());
        }

        // Invokes the specified service operation; translates exceptions appropriately.
        //
        // operationName: A string used for diagnostics.
        // function: The service action to invoke.
        //
        // Returns: The service operation result.
        protected TResult InvokeServiceOperation<TResult>(string operationName, Func<TResult> function)
        {
            // Runs outside the try, so ObjectDisposedException reaches the caller untranslated,
            // with no trace lines and no access-time update.
            VerifyOpen();

            try
            {
                Trace.WriteLine(">> " + operationName, traceCat);
                return function();
            }
            catch (Exception _exception)
            {
                // The translated exception replaces the original; the rethrow below is never
                // reached, because TransformException always throws.
                TransformException(_exception);
                throw; // Required for compiling.
            }
            finally
            {
                // Runs on success and failure alike, so every started call produces a matching
                // exit trace and refreshes LastAccessTime.
                Trace.WriteLine("<< " + operationName, traceCat);
                UpdateAccessTime();
            }
        }

        // Asserts that the client is not disposed.
        //
        // Throws ObjectDisposedException instance if diposed.
        protected virtual void VerifyOpen()
        {
            if (isDisposed)
            {
                // The message uses the runtime type name, so a subclass reports its own name.
                throw new ObjectDisposedException(GetType().Name);
            }
        }

        // Tries to close the inner channel gracefully.
        private void CloseInner()
        {
            ICommunicationObject _channel = InnerChannel;
            bool _isClosed = false;

            try
            {
                // A faulted channel skips Close, which WCF rejects in that state; _isClosed stays
                // false, so the finally block aborts it.
                switch (_channel.State)
                {
                    case CommunicationState.Closed:
                        _isClosed = true;
                        break;

                    case CommunicationState.Faulted:
                        break;

                    default:
                        Trace.WriteLine("Closing WCF client...", traceCat);
                        // If Close throws, _isClosed stays false; the catch logs the error and the
                        // finally block aborts the channel.
                        _channel.Close();
                        _isClosed = true;
                        Trace.WriteLine("Closed WCF client.", traceCat);
                        break;
                }
            }
            catch (Exception _exception)
            {
                // The error is logged and swallowed, so disposing never throws because a channel
                // failed to close.
                Trace.WriteLine("Error closing WCF client." + Environment.NewLine + _exception, traceCat);
            }
            finally
            {
                if (!_isClosed)
                {
                    Trace.WriteLine("Aborting WCF client...", traceCat);
                    // Reached for a faulted channel and for a failed Close; Abort tears the
                    // channel down without a graceful shutdown.
                    _channel.Abort();
                    Trace.WriteLine("Aborted WCF client.", traceCat);
                }
            }
        }
        #endregion

        /// <summary>
        /// Invokes the service operation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Mailbox[] GetAllAllowedMailboxes(Tokenized token)
        {
            // NoInlining keeps this method a separate frame, so GetCurrentMethod yields
            // "GetAllAllowedMailboxes" for the trace lines rather than the caller's name.
            string opname = System.Reflection.MethodBase.GetCurrentMethod().Name;

            return InvokeServiceOperation(opname, () => {
                return InnerClient.GetAllAllowedMailboxes(token);
            });
        }

        /// <summary>
        /// Invokes the service operation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MailboxRootFolder GetFolderStructureForMailbox(string mailboxGUID, Tokenized token)
        {
            string opname = System.Reflection.MethodBase.GetCurrentMethod().Name;

            return InvokeServiceOperation(opname, () => {
                return InnerClient.GetFolderStructureForMailbox(mailboxGUID, token);
            });
        }

        /// <summary>
        /// Invokes the service operation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public NotUploadedEmail[] HashArchive(HashData[] hashList, Tokenized token)
        {
            string opname = System.Reflection.MethodBase.GetCurrentMethod().Name;

            return InvokeServiceOperation(opname, () => {
                return InnerClient.HashArchive(hashList, token);
            });
        }

        /// <summary>
        /// Invokes the service operation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsAuthenticationTypeWindows()
        {
            string opname = System.Reflection.MethodBase.GetCurrentMethod().Name;

            return InvokeServiceOperation(opname, () => {
                return InnerClient.IsAuthenticationTypeWindows();
            });
        }

        /// <summary>
        /// Invokes the service operation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ArchiveAssistantInitData PerformHandShaking(Credentials c)
        {
            string opname = System.Reflection.MethodBase.GetCurrentMethod().Name;

            return InvokeServiceOperation(opname, () => {
                return InnerClient.PerformHandShaking(c);
            });
        }

        /// <summary>
        /// Invokes the service operation.
        /// </summary>
        public void ResetReImportState(Tokenized token)
        {
            string opname = System.Reflection.MethodBase.GetCurrentMethod().Name;

            // A void operation, so it goes through the Action overload of InvokeServiceOperation.
            InvokeServiceOperation(opname, () => {
                InnerClient.ResetReImportState(token);
            });
        }

        /// <summary>
        /// Invokes the service operation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Mailbox[] SearchAllowedMailboxes(string strUserSearch, Tokenized token)
        {
            string opname = System.Reflection.MethodBase.GetCurrentMethod().Name;

            return InvokeServiceOperation(opname, () => {
                return InnerClient.SearchAllowedMailboxes(strUserSearch, token);
            });
        }

        /// <summary>
        /// Invokes the service operation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Mailbox SearchUserMailboxFromEmail(string emailAddress, Tokenized token)
        {
            string opname = System.Reflection.MethodBase.GetCurrentMethod().Name;

            return InvokeServiceOperation(opname, () => {
                return InnerClient.SearchUserMailboxFromEmail(emailAddress, token);
            });
        }

        /// <summary>
        /// Invokes the service operation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ReturnResult UploadEmailChunk(byte[] chunkData, int partNumber, ref string chunkSequenceID, Tokenized token)
        {
            // A lambda cannot capture a ref parameter, so the value is copied into a local that
            // the lambda can capture and pass by ref to the inner client.
            string chunkSequenceIDInner = chunkSequenceID;
            try
            {
                string opname = System.Reflection.MethodBase.GetCurrentMethod().Name;

                return InvokeServiceOperation(opname, () => {
                    return InnerClient.UploadEmailChunk(chunkData, partNumber, ref chunkSequenceIDInner, token);
                });
            }
            finally
            {
                // Copies back whatever the inner call left in the local, even when it threw. If
                // the caller passes "A" and the service sets "B" before failing, the caller still
                // sees "B".
                chunkSequenceID = chunkSequenceIDInner;
            }
        }

        /// <summary>
        /// Invokes the service operation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public NotUploadedEmail[] UploadEmails(EmailData[] lstEmails, Tokenized token)
        {
            string opname = System.Reflection.MethodBase.GetCurrentMethod().Name;

            return InvokeServiceOperation(opname, () => {
                return InnerClient.UploadEmails(lstEmails, token);
            });
        }

        /// <summary>
        /// Invokes the service operation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SaveUserStatus(User usr, Tokenized token)
        {
            string opname = System.Reflection.MethodBase.GetCurrentMethod().Name;

            return InvokeServiceOperation(opname, () => {
                return InnerClient.SaveUserStatus(usr, token);
            });
        }

        /// <summary>
        /// Gets or sets the service endpoint address.
        /// </summary>
        public string ServiceEndpointAddress
        {
            // Read in TransformException when building connect and authorization exceptions; only
            // the constructor sets it.
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the service endpoint option.
        /// </summary>
        public ServiceEndpointOption ServiceEndpointOption
        {
            get;
            private set;
        }

        #region IDisposable

        /// <summary>
        /// Closes the inner WCF client.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // The finalizer would only set the disposed flag, so once Dispose has run it is not
            // needed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Closes the inner WCF client when disposing and marks this instance as disposed.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose does nothing, so the channel is closed at most once.
            if (!isDisposed)
            {
                // From the finalizer disposing is false, so CloseInner is skipped and the inner
                // channel is not touched; only the flag is set.
                if (disposing)
                {
                    // Dispose managed objects
                    CloseInner();
                }

                isDisposed = true;
            }
        }

        // Finalizer
        ~WcfClientWrapperArchiveAssistant()
        {
            // Runs only if Dispose was never called, because Dispose suppresses finalization.
            Dispose(disposing: false);
        }
        #endregion

    } // class
} // namespace

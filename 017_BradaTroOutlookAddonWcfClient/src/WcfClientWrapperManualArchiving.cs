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
    /// A WCF client wrapper for the manual archiving service.
    /// </summary>
    public class WcfClientWrapperManualArchiving : IClientWrapperManualArchiving, IManualArchive
    {
        // Diagnostics category: used for trace messages.
        protected const string traceCat = "Outlook.Addon.WcfClient.Wrapper";

        // Indicates whether the client has been disposed.
        protected bool isDisposed;

        /// <summary>
        /// Gets the inner WCF client instance.
        /// </summary>
        protected IManualArchive InnerClient { get; private set; }

        internal WcfClientWrapperManualArchiving(IManualArchive innerClient, string serviceEndpointAddress, ServiceEndpointOption serviceEndpointOption)
        {
            // Stored as given. IsUsable and Dispose reach the channel through InnerChannel, so the
            // inner client is expected to also implement ICommunicationObject.
            InnerClient = innerClient;
            ServiceEndpointAddress = serviceEndpointAddress;
            ServiceEndpointOption = serviceEndpointOption;
        }

        /// <summary>
        /// Invokes the service operation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Mailbox[] GetAllAllowedMailboxes(Tokenized token)
        {
            // NoInlining keeps GetCurrentMethod reporting this wrapper's own name. It is read
            // outside the lambda because inside it would return the compiler-generated lambda
            // method's name.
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
        public bool IsManualArchivingEnabled()
        {
            string opname = System.Reflection.MethodBase.GetCurrentMethod().Name;

            return InvokeServiceOperation(opname, () => {
                return InnerClient.IsManualArchivingEnabled();
            });
        }

        /// <summary>
        /// Invokes the service operation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public InitialisationData PerformHandShaking(Credentials c)
        {
            string opname = System.Reflection.MethodBase.GetCurrentMethod().Name;

            return InvokeServiceOperation(opname, () => {
                return InnerClient.PerformHandShaking(c);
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
            // A ref parameter cannot be captured by a lambda, so the sequence ID goes through this
            // local. The finally block copies it back whether the call succeeds or throws.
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
        /// Not supported by the manual archiving service; always returns false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SaveUserStatus(User usr)
        {
            string opname = System.Reflection.MethodBase.GetCurrentMethod().Name;

            // No service call happens here. Going through InvokeServiceOperation still applies the
            // disposed check, tracing and access-time update, like the other operations.
            return InvokeServiceOperation(opname, () => {
                return false;
            });
        }

        /// <summary>
        /// Gets or sets the service endpoint address.
        /// </summary>
        public string ServiceEndpointAddress
        {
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

                // Only Created and Opened count as usable. Opening, Closing, Closed and Faulted
                // all make the client unusable.
                CommunicationState innerChannelState = InnerChannel.State;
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
            // Local time. Remains DateTime.MinValue until the first operation finishes,
            // successfully or not.
            LastAccessTime = DateTime.Now;
        }

        /// <summary>
        /// Maps a WCF or transport exception to the add-in's error types and always throws. Where
        /// several checks could match, the first one in this order decides the resulting type.
        /// </summary>
        internal void TransformException(Exception exception)
        {
            switch (exception)
            {
                case EndpointNotFoundException _endpointNotFoundException:
                    throw new ServiceConnectException(ServiceEndpointAddress, exception);

                case ServerTooBusyException _serverTooBusyException:
                    throw new ServerUnavailableException(exception);
            }

            {
                // Applies to any exception carrying an inner WebException, so it takes precedence
                // over the security checks. For example, a MessageSecurityException with an inner
                // HTTP 503 response becomes ServerUnavailableException. With a null exception the
                // null-conditional makes this false.
                if (exception?.InnerException is WebException _webException)
                {
                    if (_webException.Response is HttpWebResponse _httpWebResponse)
                    {
                        if (_httpWebResponse.StatusCode == HttpStatusCode.ServiceUnavailable)
                        {
                            throw new ServerUnavailableException(exception);
                        }

                        if (_httpWebResponse.StatusCode == HttpStatusCode.InternalServerError)
                        {
                            throw new ServerInternalException(exception);
                        }
                    }
                }
            }

            {
                // Only reached when the inner response was neither 503 nor 500, for example a 401
                // or 403 reported with ProtocolError status.
                if (exception is MessageSecurityException _messageSecurityException)
                {
                    if (_messageSecurityException.InnerException is WebException _webException)
                    {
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
                        // TrustFailure is the status for a server certificate that failed
                        // validation. Other negotiation failures fall through to the catch-all.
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
                // Typed FaultException<TDetail> faults also match here. This must come before the
                // catch-all because FaultException is a CommunicationException.
                if (exception is FaultException _faultException)
                {
                    // The fault code name is forwarded when present so callers can tell server
                    // faults apart.
                    if (_faultException.Code != null)
                    {
                        throw new ServiceFaultException(_faultException.Code.Name, _faultException);
                    }

                    throw new ServiceFaultException(_faultException);
                }
            }

            // All unmatched exceptions land here, a null exception included.
            throw new ServiceCommunicationException(exception);
        }

        /// <summary>
        /// Gets the inner archive assistant client instance.
        /// </summary>
        protected IArchiveAssistant InnerClientArchiveAssistant { get; private set; }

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
            // Void operations share the generic overload's tracing, access-time update and
            // exception mapping.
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
            // Runs before the try block, so ObjectDisposedException is not mapped, not traced and
            // does not update the access time.
            VerifyOpen();

            try
            {
                Trace.WriteLine(">> " + operationName, traceCat);
                return function();
            }
            catch (Exception _exception)
            {
                // Never returns normally. The original exception is always wrapped in a mapped
                // type before leaving this method.
                TransformException(_exception);
                throw; // Required for compiling.
            }
            finally
            {
                Trace.WriteLine("<< " + operationName, traceCat);
                // Also runs on failure, so LastAccessTime marks the last attempt rather than the
                // last success.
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
                // Close is tried only outside Closed and Faulted. A Faulted channel is aborted
                // directly, and a Close that throws leaves _isClosed false so the finally block
                // aborts.
                switch (_channel.State)
                {
                    case CommunicationState.Closed:
                        _isClosed = true;
                        break;

                    case CommunicationState.Faulted:
                        break;

                    default:
                        Trace.WriteLine("Closing WCF client...", traceCat);
                        _channel.Close();
                        _isClosed = true;
                        Trace.WriteLine("Closed WCF client.", traceCat);
                        break;
                }
            }
            catch (Exception _exception)
            {
                Trace.WriteLine("Error closing WCF client." + Environment.NewLine + _exception, traceCat);
            }
            finally
            {
                if (!_isClosed)
                {
                    Trace.WriteLine("Aborting WCF client...", traceCat);
                    _channel.Abort();
                    Trace.WriteLine("Aborted WCF client.", traceCat);
                }
            }
        }
        #endregion

        #region IDisposable

        /// <summary>
        /// Closes the inner WCF client.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // An explicit Dispose leaves nothing for the finalizer to do.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Closes the inner WCF client when disposing and marks this instance as disposed.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Calls after the first do nothing.
            if (!isDisposed)
            {
                // Only explicit disposal touches the channel. During finalization the inner client
                // may already be finalized, so only the flag is set.
                if (disposing)
                {
                    // Dispose managed objects
                    CloseInner();
                }

                isDisposed = true;
            }
        }

        // Finalizer
        ~WcfClientWrapperManualArchiving()
        {
            Dispose(disposing: false);
        }
        #endregion

    } // class
} // namespace

/*
 * Wraps a WCF file-archive client so that each remote call takes the same route: every public
 * service method captures its own name and hands a lambda to InvokeServiceOperation. That method
 * drops a faulted or closed channel, lets the handshaker initialize with this wrapper, checks the
 * licence, runs the lambda and retries on selected failures. Any other failure is turned into a
 * GARMETIXAgentException by TransformException. The lambdas read innerClient and handshaker.Token
 * when they run, not when they are built, so a client or token set up during initialization is the
 * one used.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Net;
using Cookie = BradaTro.Web.Services.Base.Cookie;
using System.Reflection;
using System.Runtime.CompilerServices;
using BradaTro.Web.Services.Base;
using BradaTro.GARMETIX.Agent.Core;

namespace BradaTro.GARMETIX.Agent.WcfClient
{
    public class WcfClientWrapper : IClientWrapper
    {
        #region private members

        /// <summary>
        /// Compared with the fault message of a "GeneralError" fault: in InvokeServiceOperation it
        /// stops retries, and in TransformException it selects the PermissionDenied error code.
        /// </summary>
        private const string PermissionDenied = "PermissionDenied";
        /// <summary>
        /// Set to null when the channel is no longer usable, on a second attempt and before
        /// TestSettings; the service lambdas read this field at call time.
        /// </summary>
        private IFileArchiveAssistant innerClient;
        private Common.Utilities.Logging.ILogger logger = new Common.Utilities.Logging.DebugLogger("WcfClientWrapper");
        private IHandshaker handshaker;
        /// <summary>
        /// Used only to annotate connection and authorization errors in TransformException.
        /// </summary>
        private string lastServiceEndpointAddress = string.Empty;

        #endregion

        #region properties
        public IFileArchiveAssistant InnerClient
        {
            get { return innerClient; }
            set { innerClient = value; }
        }

        public string ServiceEndpointAddress
        {
            get { return lastServiceEndpointAddress; }
            set { lastServiceEndpointAddress = value; }
        }

        #endregion


        public WcfClientWrapper(IHandshaker handshaker)
        {
            this.handshaker = handshaker;
        }

        /// <summary>
        /// Only the Created and Opened states count as usable; Opening, Faulted, Closing and Closed
        /// all cause the caller to discard the client.
        /// </summary>
        private bool IsUsable(IFileArchiveAssistant client)
        {
            if (client == null)
                return false;
            CommunicationState communicationState = (client as ICommunicationObject).State;
            return (communicationState == CommunicationState.Created || communicationState == CommunicationState.Opened);
        }

        #region Web Services

        /// <summary>
        /// NoInlining keeps GetCurrentMethod reporting this method; if it were inlined into its
        /// caller, the logged operation name would be the caller's.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public Mailbox[] GetAllAllowedMailboxes()
        {
            var callerMethodId = MethodInfo.GetCurrentMethod().Name;
            // checkAgentStatus is false, so listing mailboxes still works when the licence has
            // expired; only the handshaker initialization runs first.
            return InvokeServiceOperation(callerMethodId, () => innerClient.GetAllAllowedMailboxes(handshaker.Token), checkAgentStatus: false);
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public MailboxRootFolder GetFolderStructureForMailbox(string mailboxGUID)
        {
            var callerMethodId = MethodInfo.GetCurrentMethod().Name;
            return InvokeServiceOperation(callerMethodId, () => innerClient.GetFolderStructureForMailbox(mailboxGUID, handshaker.Token), checkAgentStatus: false);
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public NotUploadedEmail[] HashArchive(HashData[] hashList)
        {
            var callerMethodId = MethodInfo.GetCurrentMethod().Name;
            // Uses the default checkAgentStatus of true, so an expired licence throws
            // LicenseExpiredException before any hashes are sent.
            return InvokeServiceOperation(callerMethodId, () => innerClient.HashArchive(hashList, handshaker.Token));
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public bool IsAuthenticationTypeWindows()
        {
            var callerMethodId = MethodInfo.GetCurrentMethod().Name;
            // The only service call here that sends no token; initialization still runs before it.
            return InvokeServiceOperation(callerMethodId, () => innerClient.IsAuthenticationTypeWindows(), checkAgentStatus: false);
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public Mailbox[] SearchAllowedMailboxes(string strUserSearch)
        {
            var callerMethodId = MethodInfo.GetCurrentMethod().Name;
            return InvokeServiceOperation(callerMethodId, () => innerClient.SearchAllowedMailboxes(strUserSearch, handshaker.Token), checkAgentStatus: false);
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public Mailbox SearchUserMailboxFromEmail(string emailAddress)
        {
            var callerMethodId = MethodInfo.GetCurrentMethod().Name;
            return InvokeServiceOperation(callerMethodId, () => innerClient.SearchUserMailboxFromEmail(emailAddress, handshaker.Token), checkAgentStatus: false);
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public ReturnResult UploadEmailChunk(byte[] chunkData, int partNumber, ref string chunkSequenceID)
        {
            {
                // A ref parameter cannot be captured by a lambda, so its value goes through a
                // local, and the finally block copies the local back whether the call returns or
                // throws.
                string chunkSequenceIDInner = chunkSequenceID;
                try
                {
                    var callerMethodId = MethodInfo.GetCurrentMethod().Name;
                    return InvokeServiceOperation(callerMethodId, () => innerClient.UploadEmailChunk(chunkData, partNumber, ref chunkSequenceIDInner, handshaker.Token));
                }
                finally
                {
                    chunkSequenceID = chunkSequenceIDInner;
                }
            }
        }
        
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public NotUploadedEmail[] UploadEmails(EmailData[] lstEmails)
        {
            var callerMethodId = MethodInfo.GetCurrentMethod().Name;
            return InvokeServiceOperation(callerMethodId, () => innerClient.UploadEmails(lstEmails, handshaker.Token));
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void DeleteFile(Guid databaseId, int msgId, string userId, string path)
        {
            var callerMethodId = MethodInfo.GetCurrentMethod().Name;
            // The lambda returns a dummy true because InvokeServiceOperation always needs a result
            // type; the value is discarded.
            InvokeServiceOperation(callerMethodId, () =>
            {
                innerClient.DeleteFile(databaseId, msgId, userId, path, handshaker.Token);
                return true;
            });
        }

        public void DeleteFolder(string pathToFolder, string userId)
        {
            var callerMethodId = MethodInfo.GetCurrentMethod().Name;
            InvokeServiceOperation(callerMethodId, () =>
            {
                innerClient.DeleteFolder(pathToFolder, userId, handshaker.Token);
                return true;
            });
        }

        public DBInfo[] GetDBList(DateTime? startRange, DateTime? endRange)
        {
            var callerMethodId = MethodInfo.GetCurrentMethod().Name;
            return InvokeServiceOperation(callerMethodId, () =>
            {
                return innerClient.GetDBList(startRange, endRange, handshaker.Token);
            });
        }

        public FileUpdates GetUpdates(Guid databaseId, string userId, long startTS, DateTime? startDate, DateTime? endDate, int maxCount)
        {
            var callerMethodId = MethodInfo.GetCurrentMethod().Name;
            return InvokeServiceOperation(callerMethodId, () =>
            {
                return innerClient.GetUpdates(databaseId, userId, startTS, startDate, endDate, maxCount, handshaker.Token);
            });
        }

        public FileUpdates GetUpdatesBulk(Guid databaseId, string userId, Cookie cookie, DateTime? startDate, DateTime? endDate, int maxCount)
        {
            var callerMethodId = MethodInfo.GetCurrentMethod().Name;
            return InvokeServiceOperation(callerMethodId, () =>
            {
                return innerClient.GetUpdatesBulk(databaseId, userId, cookie, startDate, endDate, maxCount, handshaker.Token);
            });
        }

        public Dictionary<Guid, long> GetUserTimestamps(string userId)
        {
            var callerMethodId = MethodInfo.GetCurrentMethod().Name;
            return InvokeServiceOperation(callerMethodId, () =>
            {
                return innerClient.GetUserTimestamps(userId, handshaker.Token);
            });
        }

        public byte[] GetAttachment(Guid databaseId, int messageId, int attachmentId, int offset, ref int size, out string filename)
        {
            var callerMethodId = MethodInfo.GetCurrentMethod().Name;

            // Same copy pattern as UploadEmailChunk for the ref and out parameters, but here they
            // are copied back only after a successful call; if the call throws, the method exits
            // by exception.
            var lsize = size;
            string lfilename = null;
            var result = InvokeServiceOperation(callerMethodId, () =>
            {
                return innerClient.GetAttachment(databaseId, messageId, attachmentId, offset, ref lsize, out lfilename, handshaker.Token);
            });
            size = lsize;
            filename = lfilename;

            return result;
        }

        public void UpdateSyncCount(int countOfFiles, int totalSyncedFolders)
        {
            var callerMethodId = MethodInfo.GetCurrentMethod().Name;
            InvokeServiceOperation(callerMethodId, () => { innerClient.UpdateSyncCount(countOfFiles, totalSyncedFolders, handshaker.Token); return true; });
        }

        public bool Uninstall()
        {
            var callerMethodId = MethodInfo.GetCurrentMethod().Name;
            return InvokeServiceOperation(callerMethodId, () =>
            {
                // Uninstall sends the credentials from a temporary token instead of
                // handshaker.Token, and doNotInitialize stops InvokeServiceOperation from running
                // the normal handshake first.
                var settings = handshaker.InitializeTemporaryToken(this);

                innerClient.Uninstall(
                    new Tokenized
                    {
                        ForceForms = settings.ForceForms,
                        Username = settings.Username,
                        Password = settings.Password
                    },
                    settings.IPAddress,
                    settings.MACAddress);

                return true;
            },
            checkAgentStatus: false,
            doNotInitialize: true);
        }

        public FileArchiveAssistantInitData Initialize()
        {
            var callerMethodId = MethodInfo.GetCurrentMethod().Name;
            // The lambda does no remote work; the call exists for the handshake and licence check
            // that InvokeServiceOperation runs before it. The data is read only after they have
            // succeeded.
            InvokeServiceOperation(callerMethodId, () => true);
            return handshaker.InitialisationData;
        }

        #endregion

        /// <summary>
        /// Runs one remote call with up to two attempts, or three after the client was discarded or
        /// a token/settings fault was seen. GARMETIXAgentException is rethrown as is; other faults are
        /// logged and mapped through TransformException once no retry is left.
        /// </summary>
        protected TResult InvokeServiceOperation<TResult>(string operationName, Func<TResult> function, bool checkAgentStatus = true, bool doNotInitialize = false)
        {
            // Every entry is logged with ">>" and each attempt ends with "<<" from the finally
            // block below.
            logger.Info(">> " + operationName);
            // Records whether a client existed on entry, before IsUsable can clear it; only then
            // does the second attempt discard the client and allow a third.
            bool clientApplication = innerClient != null;
            
            if (!IsUsable(innerClient))
            {
                innerClient = null;
            }
            // False on the first attempt; set by token or settings faults and by exceptions marked
            // for fallback, so the next Initialize call revalidates settings.
            bool forceReValidateSettings = false;

            // The loop condition is read again on each pass, so raising numberOfTries to 3 inside
            // the loop adds an attempt. Example: a fault with code "InvalidToken" on attempt 1
            // sets the limit to 3 and forces revalidation on attempt 2.
            int numberOfTries = 2;
            for (int i = 1; i <= numberOfTries; i++)
            {
                // On the second attempt a client that existed on entry is dropped, and one more
                // attempt is allowed.
                if (i == 2)
                {
                    if (clientApplication)
                    {
                        innerClient = null;
                        numberOfTries = 3;
                    }
                }
                
                try
                {
                    if (!doNotInitialize)
                    {
                        // Skipped for Uninstall; otherwise runs on every attempt, forcing
                        // revalidation once a relevant fault has been seen.
                        handshaker.Initialize(this, forceReValidateSettings);
                    }

                    if (checkAgentStatus)
                    {
                        // An expired licence first triggers one forced revalidation to refresh the
                        // data, and only if it is still expired afterwards is the call refused. If
                        // revalidation was already forced, the extra call is skipped.
                        if (!forceReValidateSettings && handshaker.InitialisationData.LicensingExpired)
                        {
                            handshaker.Initialize(this, true);
                        }
                        if (handshaker.InitialisationData.LicensingExpired)
                        {
                            throw new GARMETIXAgentException(GARMETIXAgentErrorCode.LicenseExpiredException);
                        }
                    }

                    return function();
                }
                catch (GARMETIXAgentException ex)
                {
                    logger.Error("{0} - attempt {1:d} failed: {2}", operationName, i, ex);
                    // Agent exceptions, including the licence refusal above, are rethrown at once
                    // and never retried.
                    throw;
                }
                catch (FaultException ex)
                {
                    // Codes naming a bad token, a missing agent or a settings mismatch force
                    // revalidation and allow three attempts in total.
                    var code = ex.Code.Name;
                    if (code == "InvalidToken" || code == "AgentNotFound" || code == "ArchiveAssistantSettingsIdMismatch")
                    {
                        forceReValidateSettings = true;
                        numberOfTries = 3;
                    }
                    logger.Info("{0} - attempt {1:d} failed: {2}", operationName, i, ex.ToString());

                    // The listed configuration, permission and licence faults are final and end
                    // the loop at once; other faults are retried until the last attempt.
                    if (i == numberOfTries || code == "GARMETIXConfigNotSet" || code == "ManualArchivingDisabled" ||
                        code == "LicenseExpiredOrNotValid" || (code == "GeneralError" && ex.Message == PermissionDenied))
                    {
                        throw TransformException(ex);
                    }
                }
                catch (Exception exception)
                {
                    // Yields null when the Data entry is missing or is not a bool, and null counts
                    // as "no fallback".
                    var fallback = exception.Data["BradaTro.GARMETIX.Agent.Fallback"] as bool?;
                    logger.Error("{0} - attempt {1:d} failed: {2}", operationName, i, exception);
                    // Example: with two attempts, an exception marked with a true fallback flag on
                    // attempt 1 forces revalidation and retries; on attempt 2 the same exception
                    // is mapped and thrown.
                    if (i < numberOfTries && fallback.HasValue && fallback.Value)
                    {
                        //reinitialize client
                        forceReValidateSettings = true;
                    }
                    else
                    {
                        throw TransformException(exception);
                    }
                }
                finally
                {
                    // Runs after each attempt, including one that returns or throws, so a retried
                    // call logs "<<" more than once.
                    logger.Info("<< " + operationName);
                }
            }

            throw new GARMETIXAgentException(@"ServiceOperation failed", GARMETIXAgentErrorCode.ServiceCommunicationException);
        }

        /// <summary>
        /// Maps a transport or server exception to an GARMETIXAgentException. The checks run in order
        /// and the first match wins; anything left over becomes ServiceCommunicationException.
        /// </summary>
        internal Exception TransformException(Exception exception)
        {
            // The checks below run in order and the first match wins, so more specific transport
            // checks come before the general FaultException mapping.
            if (exception is GARMETIXAgentException)
                return exception;

            // When an address is known, it is appended to the error as a suffix with a leading
            // space, in parentheses.
            if (exception is EndpointNotFoundException)
                return new GARMETIXAgentException(GARMETIXAgentErrorCode.ServiceConnectException, exception, string.IsNullOrWhiteSpace(ServiceEndpointAddress) ? string.Empty : string.Format(" ({0})", ServiceEndpointAddress));

            if (exception is ServerTooBusyException)
                return new GARMETIXAgentException(GARMETIXAgentErrorCode.ServerUnavailableException, exception);

            // Only a 503 or 500 HTTP response in the inner WebException is mapped here; other
            // statuses, or no response, fall through to the later checks.
            if (exception != null && exception.InnerException is WebException)
            {
                var transportException = exception.InnerException as WebException;
                var webResponce = transportException.Response as HttpWebResponse;
                if (webResponce != null)
                {
                    if (webResponce.StatusCode == HttpStatusCode.ServiceUnavailable)
                        return new GARMETIXAgentException(GARMETIXAgentErrorCode.ServerUnavailableException, exception);

                    if (webResponce.StatusCode == HttpStatusCode.InternalServerError)
                        return new GARMETIXAgentException(GARMETIXAgentErrorCode.ServerInternalException, exception);
                }
            }

            // Mapped to an authorization error only when the inner WebException has a protocol
            // error status; otherwise it falls through.
            if (exception is System.ServiceModel.Security.MessageSecurityException)
            {
                var webException = exception.InnerException as WebException;
                if (webException != null && webException.Status == WebExceptionStatus.ProtocolError)
                    return new GARMETIXAgentException(GARMETIXAgentErrorCode.ServiceAuthorizationException, exception, ServiceEndpointAddress);

            }

            // A trust failure in the inner WebException points to certificate validation; other
            // negotiation failures fall through to the generic error.
            if (exception is System.ServiceModel.Security.SecurityNegotiationException)
            {
                var webException = exception.InnerException as WebException;
                if (webException != null && webException.Status == WebExceptionStatus.TrustFailure)
                    return new GARMETIXAgentException(GARMETIXAgentErrorCode.ServerCertificateValidationException, exception);
            }

            if (exception is TimeoutException)
                return new GARMETIXAgentException(GARMETIXAgentErrorCode.ServiceTimeoutException, exception);

            // Fault codes not named in the switch keep the generic ServiceFaultException code.
            if (exception is FaultException)
            {
                var error = GARMETIXAgentErrorCode.ServiceFaultException;
                var fe = exception as FaultException;
                var faultCode = fe.Code;
                if (faultCode != null)
                {
                    switch (faultCode.Name)
                    {
                        case "ManualArchivingDisabled":
                            error = GARMETIXAgentErrorCode.FileArchivingPermissionsException;
                            break;
                        case "ExcludedUserAuthenticationFailure":
                            error = GARMETIXAgentErrorCode.ServiceFaultException_ExcludedUserAuthenticationFailure;
                            break;
                        case "WindowsAuthenticationFailure":
                            error = GARMETIXAgentErrorCode.ServiceFaultException_WindowsAuthenticationFailure;
                            break;
                        case "FormsAuthenticationFailure":
                            error = GARMETIXAgentErrorCode.ServiceFaultException_FormsAuthenticationFailure;
                            break;
                    case "GARMETIXConfigNotSet":
                        error = GARMETIXAgentErrorCode.ServerConfigurationException;
                        break;
                    case "LicenseExpiredOrNotValid":
                        error = GARMETIXAgentErrorCode.LicenseExpiredException;
                            break;
                        case "GeneralError":
                            // A "GeneralError" fault with any other message keeps the generic
                            // fault code.
                            if (exception.Message == PermissionDenied)
                            {
                                error = GARMETIXAgentErrorCode.ServiceFaultException_PermissionDenied;
                            }
                            break;
                    }
                }
                return new GARMETIXAgentException(error, fe);
            }
            // Anything not matched above, including a null exception, becomes a
            // ServiceCommunicationException.
            return new GARMETIXAgentException(GARMETIXAgentErrorCode.ServiceCommunicationException, exception);
        }

        /// <summary>
        /// The client is discarded first so the handshaker tests the given settings on a new
        /// connection. This bypasses InvokeServiceOperation, so there is no retry and no licence
        /// check, and errors are only mapped.
        /// </summary>
        public Mailbox TestSettings(Settings settings)
        {
            innerClient = null;
            try
            {
                return handshaker.TestSettings(this, settings);
            }
            catch (Exception exception)
            {
                logger.Error("TestSettings - " + exception);
                throw TransformException(exception);
            }
        }

        /// <summary>
        /// Read straight from the handshaker, so it is only meaningful after an initialization has
        /// run.
        /// </summary>
        public FileArchiveAssistantInitData InitialisationData
        {
            get { return handshaker.InitialisationData; }
        }

        /// <summary>
        /// Called outside InvokeServiceOperation, so there is no initialization or retry; failures
        /// are logged and mapped.
        /// </summary>
        public string GetServerVersion()
        {
            try
            {
                return handshaker.GetServerVersion();
            }
            catch (Exception exception)
            {
                logger.Error("GetServerVersion - " + exception);
                throw TransformException(exception);
            }
        }

        /// <summary>
        /// Like GetServerVersion, this has a single attempt with mapped errors.
        /// </summary>
        public Version CheckServerVersion()
        {
            try
            {
                return handshaker.CheckServerVersion(true, true);
            }
            catch (Exception exception)
            {
                logger.Error("CheckServerVersion - " + exception);
                throw TransformException(exception);
            }
        }
    }
}

using BradaTro.Web.Services.Base;
using System;
using System.Diagnostics;
using System.Security.Authentication;

namespace BradaTro.Outlook.Addon.Core
{
  /// <summary>
  /// Service proxy for checking the version of the service.
  /// </summary>
  public class ClientProxyCheckVersion : IClientProxy
  {
    /// <summary>
    /// Trace category.
    /// </summary>
    private const string traceCat = "Outlook.Addon.ClientProxy.CheckVersion";

    /// <summary>
    /// The maximum number of reinitializations for a ServiceConnectException thrown.
    /// </summary>
    private const int MaxReinitializationsForServiceConnectException = 1; // 1 more sets of prompts (2 in total).

    /// <summary>
    /// The maximum number of reinitializations for a ServiceAuthorizationException thrown.
    /// </summary>
    private const int MaxReinitializationsForServiceAuthorizationException = 1; // 1 more sets of prompts (2 in total).

    /// <summary>
    /// The maximum number of reinitializations for a WindowsAuthenticationFailureException thrown.
    /// </summary>
    private const int
      MaxReinitializationsForWindowsAuthenticationFailure = 1; // 1 more sets of Windows Authentication prompts (2 in total).

    /// <summary>
    /// The maximum number of reinitializations for a FormsCredentialsEmptyException thrown.
    /// </summary>
    private const int
      MaxReinitializationsForFormsCredentialsEmpty = 1; // 1 more sets of Forms Credentials prompts (2 in total).

    /// <summary>
    /// The maximum number of reinitializations for a FormsAuthenticationFailureException thrown.
    /// </summary>
    private const int
      MaxReinitializationsForFormsAuthenticationFailure = 3; // 3 more sets of Forms Authentication prompts (4 in total).

    /// <summary>
    /// The maximum number of reinitializations for an InvalidTokenException thrown.
    /// </summary>
    private const int MaxReinitializationsForInvalidToken = 3; // 3 more sets of Forms Authentication prompts (4 in total).

    /// <summary>
    /// Indicates if the object has been disposed.
    /// </summary>
    private bool isDisposed;

    /// <summary>
    /// Cached value of "Windows Authentication" property
    /// </summary>
    private bool useWindowsAuthentication;

    /// <summary>
    /// Reference to the ArchivingCoordinator and hence the ClientFactory.
    /// </summary>
    private ArchivingCoordinator ArchivingCoordinator { get; set; }

    /// <summary>
    /// The active ClientFactory.
    /// </summary>
    private IClientFactory ClientFactory
    {
      // Read from the coordinator on every access, so a factory replaced on the coordinator is
      // used without rebuilding this proxy.
      get { return ArchivingCoordinator.ClientFactoryVersionCheck; }
    }

    /// <summary>
    /// The Service Endpoint (i.e. URI) that this client proxy uses to connect to the archiving service.
    /// </summary>
    public string ServiceEndpointAddress
    {
      get
      {
        // Recomputed on every read from the current server address setting and the cached
        // authentication flag, so a changed setting takes effect on the next call.
        string serverAddress = ArchivingCoordinator.ArchiveSettings.ServerAddress;
        bool useWindowsAuthentication = this.useWindowsAuthentication;
        return ClientFactory.ResolveServiceEndpointAddress(serverAddress, useWindowsAuthentication);
      }
    }

    /// <summary>
    /// The client recycler used to create and dispose of ICustomClient objects.
    /// </summary>
    private ClientRecycler ClientRecycler { get; set; }

    /// <summary>
    /// The lock object for the initialization method.
    /// </summary>
    private readonly object initializationLock = new object();

    /// <summary>
    /// Construct with the given archiving coordinator.
    /// </summary>
    /// <param name="archivingCoordinator">The archiving coordinator that manages the entire archiving process.</param>
    public ClientProxyCheckVersion(ArchivingCoordinator archivingCoordinator)
    {
      ArchivingCoordinator = archivingCoordinator;
      // This proxy owns the recycler and disposes of it in Dispose(bool).
      ClientRecycler = new ClientRecycler(archivingCoordinator);
    }

    /// <summary>
    /// Checks the protocol version used to communicate with the service.
    /// </summary>
    /// <param name="ownerDialog">The dialog that owns this request. Used for modal dialogs that the user needs to close before continuing.</param>
    internal void CheckProtocolVersion(IOwnerDialog ownerDialog)
    {
      // The local version is parsed first, so a bad setting fails before any service call or
      // prompt happens.
      Version addonProtocolVersion = GetAddonProtocolVersion();
      Version serviceProtocolVersion = GetServiceProtocolVersion(ownerDialog);

      // Only the major parts are compared. Add-on 2.3 with service 2.9 passes; add-on 2.3 with
      // service 3.0 throws. Minor, build and revision differences are always accepted.
      if (addonProtocolVersion.Major != serviceProtocolVersion.Major)
      {
        throw new ServiceProtocolVersionException(addonProtocolVersion, serviceProtocolVersion);
      }
    }

    /// <summary>
    /// Gets the local (i.e. add-on) protocol version.
    /// </summary>
    /// <returns>The protocol version.</returns>
    private Version GetAddonProtocolVersion()
    {
      // Version.Parse needs two to four numeric parts. "2.1" parses, but "2" or an empty setting
      // throws and is wrapped below.
      string addonProtocolVersionString = Properties.Settings.Default.AddonProtocolVersion;
      Trace.WriteLine(string.Format("Addon protocol version: {0}.", addonProtocolVersionString), traceCat);

      try
      {
        return Version.Parse(addonProtocolVersionString);
      }
      catch (Exception exception)
      {
        // Any parse failure surfaces as one exception type, with the original kept as the inner
        // exception.
        throw new ApplicationException("Addon protocol version number could not be parsed.", exception);
      }
    }

    /// <summary>
    /// Gets the service protocol version.
    /// </summary>
    /// <param name="ownerDialog">The dialog that owns this request. Used for modal dialogs that the user needs to close before continuing.</param>
    /// <returns>The service protocol version.</returns>
    internal Version GetServiceProtocolVersion(IOwnerDialog ownerDialog)
    {
      return UsingClient(ownerDialog, client =>
        {
          string serviceProtocolVersionString = client.GetVersionNumber();
          // A null reply is reported with its own message here rather than as a parse failure.
          if (serviceProtocolVersionString == null)
          {
            throw new ServiceResultException("Protocol version number was returned as null by the service.");
          }

          Trace.WriteLine(string.Format("Service protocol version: {0}.", serviceProtocolVersionString), traceCat);

          try
          {
            // "3.1" gives major 3. A one-part reply such as "3" also fails here and becomes a
            // ServiceResultException.
            return Version.Parse(serviceProtocolVersionString);
          }
          catch (Exception exception)
          {
            throw new ServiceResultException("Service protocol version number could not be parsed.", exception);
          }
        });
    }

    /// <summary>
    /// Gets the full Service Endpoint (i.e. URI) that this client proxy uses to connect to the archiving service.
    /// </summary>
    /// <returns>The URI.</returns>
    private string GetServiceEndpointAddress()
    {
      string serverAddress = ArchivingCoordinator.ArchiveSettings.ServerAddress;
      bool useWindowsAuthentication = this.useWindowsAuthentication;
      return ClientFactory.ResolveServiceEndpointAddress(serverAddress, useWindowsAuthentication);
    }

    /// <summary>
    /// Uses an active service client in the action provided, waiting for the lock to be acquired if need be.
    /// </summary>
    /// <param name="ownerDialog">The dialog that owns this request. Used for modal dialogs that the user needs to close before continuing.</param>
    /// <param name="action">The action in which the client will be active.</param>
    private void UsingClient(IOwnerDialog ownerDialog, Action<ICheckVersion> action)
    {
      // Goes through the function overload so both overloads share the same tracing and rethrow.
      UsingClient(ownerDialog, action.ReturnTrue());
    }

    /// <summary>
    /// Uses an active service client in the function provided, waiting for the lock to be acquired if need be.
    /// </summary>
    /// <typeparam name="TResult">The return type of the supplied function.</typeparam>
    /// <param name="ownerDialog">The dialog that owns this request. Used for modal dialogs that the user needs to close before continuing.</param>
    /// <param name="function">The function in which the client will be active.</param>
    /// <returns>The return value from the function.</returns>
    private TResult UsingClient<TResult>(IOwnerDialog ownerDialog, Func<ICheckVersion, TResult> function)
    {
      try
      {
        return ClientRecycler.UsingClient(function);
      }
      catch (Exception exception)
      {
        // Every failure is traced and then rethrown with its original stack trace; nothing is
        // swallowed here.
        Trace.WriteLine("Error: " + exception, traceCat);
        throw;
      }
    }

    /// <summary>
    /// Presents a dialog to the user for them to enter their forms credentials.
    /// </summary>
    /// <param name="ownerDialog">The dialog that owns this request. Used for modal dialogs that the user needs to close before continuing.</param>
    /// <returns>Whether valid forms credentials have been entered.</returns>
    private bool LaunchFormsCredentialsDialog(IOwnerDialog ownerDialog)
    {
      IFormsCredentialsDialog formsCredentialsDialog = ArchivingCoordinator.DialogFactory.CreateFormsCredentialsDialog(ownerDialog);

      return formsCredentialsDialog.LaunchDialog();
    }

    #region IDisposable

    /// <summary>
    /// Disposes of unused resources.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      // The finaliser has nothing left to do after an explicit dispose, so it is suppressed.
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Disposes of unused resources.
    /// </summary>
    /// <param name="disposing">Whether the class is currently getting disposed.</param>
    protected virtual void Dispose(bool disposing)
    {
      // A second call is a no-op.
      if (!isDisposed)
      {
        // The recycler is disposed of only on an explicit dispose. From the finaliser (disposing
        // false), other managed objects may already have been finalised, so only the reference is
        // dropped.
        if (disposing && ClientRecycler != null)
        {
          ClientRecycler.Dispose();
        }
        // Cleared on both paths, so the proxy cannot reach the recycler after disposal.
        ClientRecycler = null;
        isDisposed = true;
      }
    }

    /// <summary>
    /// Finaliser method, equal to calling Dispose(false);
    /// </summary>
    ~ClientProxyCheckVersion()
    {
      Dispose(false);
    }

    #endregion

    #region Explicit Interface Methods

    void IClientProxy.Deinitialize()
    {
      throw new NotImplementedException();
    }

    void IClientProxy.Dispose()
    {
      throw new NotImplementedException();
    }

    Mailbox[] IClientProxy.GetAllAllowedMailboxes(IOwnerDialog ownerDialog)
    {
      throw new NotImplementedException();
    }

    MailboxRootFolder IClientProxy.GetFolderStructureForMailbox(string mailboxGuid, IOwnerDialog ownerDialog)
    {
      throw new NotImplementedException();
    }

    NotUploadedEmail[] IClientProxy.HashArchive(System.Collections.Generic.ICollection<HashData> hashes, IOwnerDialog ownerDialog)
    {
      throw new NotImplementedException();
    }

    InitialisationData IClientProxy.Initialize(IOwnerDialog ownerDialog)
    {
      throw new NotImplementedException();
    }

    Mailbox[] IClientProxy.SearchAllowedMailboxes(string searchText, IOwnerDialog ownerDialog)
    {
      throw new NotImplementedException();
    }

    Mailbox IClientProxy.SearchUserMailboxFromEmail(string emailAddress, IOwnerDialog ownerDialog)
    {
      throw new NotImplementedException();
    }

    string IClientProxy.ServiceEndpointAddress
    {
      get { throw new NotImplementedException(); }
    }

    void IClientProxy.TestConnection(IOwnerDialog ownerDialog)
    {
      throw new NotImplementedException();
    }

    bool IClientProxy.TryGetAllAllowedMailboxes(out System.Collections.Generic.IList<Mailbox> mailboxes,
      IOwnerDialog ownerDialog)
    {
      throw new NotImplementedException();
    }

    ReturnResult IClientProxy.UploadEmailChunk(byte[] chunkData, int partNumber, ref string chunkSequenceID,
      IOwnerDialog ownerDialog)
    {
      throw new NotImplementedException();
    }

    NotUploadedEmail[] IClientProxy.UploadEmails(System.Collections.Generic.ICollection<EmailData> emails, IOwnerDialog ownerDialog)
    {
      throw new NotImplementedException();
    }

    bool IClientProxy.SaveUserStatus(User user, IOwnerDialog ownerDialog)
    {
      throw new NotImplementedException();
    }

    void IClientProxy.ResetReimport(IOwnerDialog ownerDialog)
    {
      throw new NotImplementedException();
    }

    #endregion
  }
}

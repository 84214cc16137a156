/*
 * Pools web-service client wrappers of three kinds (version check, archive assistant and manual
 * archiving), so callers can reuse recent connections instead of opening one per call. Each kind
 * has a FIFO queue of idle clients and a set of clients on loan. The UsingClient overloads acquire
 * a client, run the caller's delegate and release the client in a finally block. Acquiring
 * discards stale idle clients until it finds a fresh one, or else creates one through the
 * coordinator's factories, and releasing re-queues a client only while it is still fresh and there
 * is room. One lock guards all pool state, and Dispose closes every client it tracks, after which
 * acquiring throws.
 */
using BradaTro.Web.Services.Base;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BradaTro.Outlook.Addon.Core
{
    /// <summary>
    /// http://stackoverflow.com/questions/38143/what-is-the-best-way-to-call-a-wcf-service-in-net-c
    /// </summary>
    public class ClientRecycler: IDisposable
    {
        /// <summary>
        /// A single lock guards all six collections and isDisposed, so the three pools never change
        /// concurrently with each other or with Dispose.
        /// </summary>
        private readonly object syncLock = new object();
        /// <summary>
        /// This caps each idle queue: if 8 idle clients are already waiting, a released client is
        /// closed instead of queued.
        /// </summary>
        private const int MaxInactiveClientsCount = 8;
        /// <summary>
        /// A client last accessed 30 s ago counts as fresh; one last accessed 45 s ago is closed
        /// the next time it is dequeued or released.
        /// </summary>
        private static readonly TimeSpan InactiveClientsExpiry = TimeSpan.FromSeconds(40);
        /// <summary>
        /// Idle clients, oldest at the head; 8 is only the initial capacity, and the release
        /// methods enforce the cap.
        /// </summary>
        private readonly Queue<IClientWrapperCheckVersion> inactiveClientsCheckVersion = new Queue<IClientWrapperCheckVersion>(MaxInactiveClientsCount);
        /// <summary>
        /// Clients currently lent out, tracked so that Dispose can close them even while a caller
        /// still holds them.
        /// </summary>
        private readonly HashSet<IClientWrapperCheckVersion> activeClientsCheckVersion = new HashSet<IClientWrapperCheckVersion>();
        private readonly Queue<IClientWrapperArchiveAssistant> inactiveClientsArchiveAssistant = new Queue<IClientWrapperArchiveAssistant>(MaxInactiveClientsCount);
        private readonly HashSet<IClientWrapperArchiveAssistant> activeClientsArchiveAssistant = new HashSet<IClientWrapperArchiveAssistant>();
        /// <summary>
        /// The idle queue and active set for manual-archiving clients follow the same rules as the
        /// two pairs above.
        /// </summary>
        private readonly Queue<IClientWrapperManualArchiving> inactiveClients = new Queue<IClientWrapperManualArchiving>(MaxInactiveClientsCount);
        private readonly HashSet<IClientWrapperManualArchiving> activeClients = new HashSet<IClientWrapperManualArchiving>();
        /// <summary>
        /// The coordinator is only stored here; factories and endpoint addresses are read from it
        /// on every access.
        /// </summary>
        public ClientRecycler(ArchivingCoordinator archivingCoordinator)
        {
            ArchivingCoordinator = archivingCoordinator;
        }
        /// <summary>
        /// Dispose(true) sets this under the lock; the finalizer path sets it without the lock.
        /// </summary>
        bool isDisposed;

        private ArchivingCoordinator ArchivingCoordinator { get; set; }
        private IClientFactory ClientFactoryVersionCheck { get { return ArchivingCoordinator.ClientFactoryVersionCheck; } }
        private IClientFactory ClientFactory { get { return ArchivingCoordinator.ClientFactory; } }

        /// <summary>
        /// This is read through on each use, and IsFresh compares pooled clients against it, so a
        /// changed address makes older clients stale.
        /// </summary>
        public string ServiceEndpointAddress { get { return ArchivingCoordinator.ClientProxy.ServiceEndpointAddress; } }
        public string ServiceEndpointAddressVersionCheck { get { return ArchivingCoordinator.ClientProxyCheckVersion.ServiceEndpointAddress; } }

        /// <summary>
        /// The action is adapted with ReturnTrue and passed to the Func overload, so each client
        /// kind has one place that acquires and releases.
        /// </summary>
        public void UsingClient(Action<ICheckVersion> action)
            => UsingClient(action.ReturnTrue());
        public TResult UsingClient<TResult>(Func<ICheckVersion, TResult> function)
        {
            var client = AcquireClientCheckVersion();
            // The finally block releases the client even when the delegate throws, and the release
            // method decides whether to pool or close it.
            try{ return function(client); }
            finally { ReleaseClientCheckVersion(client); }
        }

        public void UsingClient(Action<IArchiveAssistant> action)
            => UsingClient(action.ReturnTrue());

        public TResult UsingClient<TResult>(Func<IArchiveAssistant, TResult> function)
        {
            var client = AcquireClientArchiveAssistant();
            try { return function(client); }
            finally { ReleaseClientArchiveAssistant(client); }
        }

        public void UsingClient(Action<IManualArchive> action)
            => UsingClient(action.ReturnTrue());
        public TResult UsingClient<TResult>(Func<IManualArchive, TResult> function)
        {
            var client = AcquireClient();
            try { return function(client); }
            finally { ReleaseClient(client); }
        }

        /// <summary>
        /// Dequeues idle clients oldest first and closes each stale one until a fresh one turns up.
        /// If the queue empties, a new client is created for ServiceEndpointAddress. Either way the
        /// client is added to the active set before it is returned, and after Dispose this throws
        /// ObjectDisposedException.
        /// </summary>
        private IClientWrapperManualArchiving AcquireClient()
        { 
            lock (syncLock)
            {
                if (isDisposed)
                    throw new ObjectDisposedException(GetType().FullName);
                //"The Dequeue method gets the object from the beginning of the Queue."
                IClientWrapperManualArchiving client = null;
                while (inactiveClients.Any())
                {
                    var candidate = inactiveClients.Dequeue();

                    if (IsFresh(candidate))
                    {
                        client = candidate;
                        break;
                    }

                    CloseClient(candidate);
                }
                
                if (client == null)
                    client = (IClientWrapperManualArchiving)ClientFactory.CreateClient(ServiceEndpointAddress);

                activeClients.Add(client);
                return client;
            }
        }
        /// <summary>
        /// Same steps as AcquireClient, but using the version-check factory and
        /// ServiceEndpointAddressVersionCheck.
        /// </summary>
        private IClientWrapperCheckVersion AcquireClientCheckVersion()
        {
            lock (syncLock)
            {
                if (isDisposed)
                    throw new ObjectDisposedException(GetType().FullName);
                //"The Dequeue method gets the object from the beginning of the Queue."
                IClientWrapperCheckVersion client = null;
                while (inactiveClientsCheckVersion.Any())
                {
                    var candidate = inactiveClientsCheckVersion.Dequeue();

                    if (IsFresh(candidate))
                    {
                        client = candidate;
                        break;
                    }

                    CloseClient(candidate);
                }

                if (client == null)
                    client = (IClientWrapperCheckVersion)ClientFactoryVersionCheck.CreateClient(ServiceEndpointAddressVersionCheck);

                activeClientsCheckVersion.Add(client);
                return client;
            }
        }
        /// <summary>
        /// Same steps as AcquireClient, using the main factory and ServiceEndpointAddress.
        /// </summary>
        private IClientWrapperArchiveAssistant AcquireClientArchiveAssistant()
        {
            lock (syncLock)
            {
                if (isDisposed)
                    throw new ObjectDisposedException(GetType().FullName);
                //"The Dequeue method gets the object from the beginning of the Queue."
                IClientWrapperArchiveAssistant client = null;
                while (inactiveClientsArchiveAssistant.Any())
                {
                    var candidate = inactiveClientsArchiveAssistant.Dequeue();

                    if (IsFresh(candidate))
                    {
                        client = candidate;
                        break;
                    }

                    CloseClient(candidate);
                }

                if (client == null)
                    client = (IClientWrapperArchiveAssistant)ClientFactory.CreateClient(ServiceEndpointAddress);

                activeClientsArchiveAssistant.Add(client);
                return client;
            }
        }
        /// <summary>
        /// Removes the client from the active set, then queues it only if the recycler is not
        /// disposed, the client is fresh and fewer than 8 idle clients wait; otherwise it closes
        /// the client. The result reports whether it was pooled, and UsingClient ignores it.
        /// </summary>
        private bool ReleaseClient(IClientWrapperManualArchiving client)
        {
            lock (syncLock)
            {
                activeClients.Remove(client);

                // The isDisposed check covers a client returned after Dispose ran: it is closed
                // here rather than queued into an emptied pool.
                if (!isDisposed && IsFresh(client) && inactiveClients.Count < MaxInactiveClientsCount)
                {
                    inactiveClients.Enqueue(client);
                    return true;
                }
                else
                {
                    CloseClient(client);
                    return false;
                }
            }
        }
        /// <summary>
        /// Same release rules, applied to the archive-assistant pool.
        /// </summary>
        private bool ReleaseClientArchiveAssistant(IClientWrapperArchiveAssistant client)
        {
            lock (syncLock)
            {
                activeClientsArchiveAssistant.Remove(client);

                if (!isDisposed && IsFresh(client) && inactiveClientsArchiveAssistant.Count < MaxInactiveClientsCount)
                {
                    inactiveClientsArchiveAssistant.Enqueue(client);
                    return true;
                }
                else
                {
                    CloseClient(client);
                    return false;
                }
            }
        }
        /// <summary>
        /// Same release rules, applied to the version-check pool.
        /// </summary>
        private bool ReleaseClientCheckVersion(IClientWrapperCheckVersion client)
        {
            lock (syncLock)
            {
                activeClientsCheckVersion.Remove(client);

                if (!isDisposed && IsFresh(client) && inactiveClientsCheckVersion.Count < MaxInactiveClientsCount)
                {
                    inactiveClientsCheckVersion.Enqueue(client);
                    return true;
                }
                else { 
                    CloseClient(client);
                    return false;
                }
            }
        }
        /// <summary>
        /// Closing a client means disposing its wrapper.
        /// </summary>
        private void CloseClient(IClientWrapper client)
        {
            client.Dispose();
        }
        /// <summary>
        /// Fresh means last accessed under 40 s ago, reported usable, and bound to the same address
        /// as ServiceEndpointAddress. The lock is re-entrant, so calling this while acquire or
        /// release already holds syncLock does not deadlock.
        /// </summary>
        private bool IsFresh(IClientWrapper inactiveClient)
        {
            lock (syncLock)
            {
                return (DateTime.Now - inactiveClient.LastAccessTime) < InactiveClientsExpiry
                    && inactiveClient.IsUsable && inactiveClient.ServiceEndpointAddress.Equals(ServiceEndpointAddress);
            }
        }

        #region IDisposable Members
        // Public implementation of Dispose pattern callable by consumers. 
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Protected implementation of Dispose pattern. 
        protected virtual void Dispose(bool disposing)
        {
            // A second call does nothing, because isDisposed is already true.
            if (!isDisposed)
            {
                if (disposing)
                {
                    lock (syncLock)
                    {
                        // Active clients are closed even if a caller is still using one; that
                        // caller's later release sees isDisposed and closes it rather than
                        // re-queueing it.
                        foreach (var client in activeClients)
                            CloseClient(client);
                        activeClients.Clear();
                        while(inactiveClients.Any()) { 
                            var client = inactiveClients.Dequeue();
                            CloseClient(client);
                        }
                        foreach (var client in activeClientsCheckVersion)
                            CloseClient(client);
                        activeClientsCheckVersion.Clear();
                        while (inactiveClientsCheckVersion.Any())
                            CloseClient(inactiveClientsCheckVersion.Dequeue());
                        foreach (var client in activeClientsArchiveAssistant)
                            CloseClient(client);
                        activeClientsArchiveAssistant.Clear();
                        while (inactiveClientsArchiveAssistant.Any())
                            CloseClient(inactiveClientsArchiveAssistant.Dequeue());
                        // The flag is set inside the lock, so an acquire waiting on the lock sees
                        // it and throws instead of reusing the emptied pools.
                        isDisposed = true;
                    }
                }
                else
                {
                    // The finalizer path only marks the object disposed and leaves pooled clients
                    // alone.
                    isDisposed = true;
                }
            }
        }
        /// <summary>
        /// Runs only if Dispose was never called, since Dispose suppresses finalization.
        /// </summary>
        ~ClientRecycler()
        {
            Dispose(false);
        }
        #endregion
    }
}

/*
 * Wraps a configuration service client and exposes its databases, search indices, scheduler method
 * and indexing sync interval, logging every failure. The constructor creates the client and
 * subscribes the caller's handler to its SettingsChanged event; Dispose removes that same handler
 * and disposes the client. Most getters log and rethrow on failure. ScheduleMethod instead falls
 * back to a default value. SyncInterval prefers a local config key, then the service value, then
 * the last value it returned, and records each result in a field that PreviousSyncInterval
 * exposes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Logger = BradaTro.Common.Utilities.Logging.DebugLogger;
using BradaTro.ConfigurationService;
using BradaTro.ConfigurationService.Base;

namespace BradaTro.Search.Core
{
    /// <summary>
    /// Wrapper for Configuration Service Client that handles service faults
    /// </summary>
    public class CsAdapter : IDisposable
    {
        private bool disposed;
        private SettingsChangedEventHandler settingsChangedEventHandler;
        private CSClient client;
        private Logger logger;
        /// <summary>
        /// -1 means SyncInterval has not produced a value yet, so a service failure on the first
        /// call falls back to the fixed 10000 instead of this field.
        /// </summary>
        int previousSyncInterval = -1;

        public BradaTro.ConfigurationService.Base.Database[] Databases
        {
            get
            {
                try
                {
                    return client.Store.Databases;
                }
                catch (System.ServiceModel.FaultException<ConfigurationServiceException> e)
                {
                    // Service faults carry their own message in Detail, so that message is logged
                    // instead of the exception's. The exception is then rethrown unchanged.
                    logger.Error("Failed to get databases: {0}", e.Detail.Message);
                    throw;
                }
                catch (Exception e)
                {
                    logger.Error("Could not get databases: {0}", e.Message);
                    throw;
                }
                
            }
        }

        public List<BradaTro.ConfigurationService.Base.IndexData> Indices
        {
            get
            {
                try
                {
                    return client.Search.DBData;
                }
                catch (System.ServiceModel.FaultException<ConfigurationServiceException> e)
                {
                    logger.Error("Failed to get indices: {0}", e.Detail.Message);
                    throw;
                }
                catch (Exception e)
                {
                    logger.Error("Could not get indices: {0}", e.Message);
                    throw;
                }
            }
        }

        public BradaTro.ConfigurationService.Base.SchedulerConf.SchedulerMethod ScheduleMethod
        {
            get
            {
                try
                {
                    return client.Search.SchedulerConfiguration.Method;
                }
                catch (Exception e)
                {
                    // Unlike the other getters, any failure here is swallowed and Immediate is
                    // returned, so callers never see an exception from this property.
                    logger.Error("Could not get index SchedulerMethod: {0}. Return 'SchedulerMethod.Immediate'", e.Message);
                    return SchedulerConf.SchedulerMethod.Immediate;
                }
            }
        }

        private Int32 IndexingScheduleInterval
        {
            get
            {
                try
                {
                    SchedulerConf schedulerConfig = client.Search.SchedulerConfiguration;
                    // Convert.ToInt32 throws OverflowException when the millisecond value is
                    // outside Int32 range. The general catch below logs that exception and
                    // rethrows it.
                    int interval = Convert.ToInt32(schedulerConfig.CalculateIntervalInMS());
                    return interval;
                }
                catch (System.ServiceModel.FaultException<ConfigurationServiceException> e)
                {
                    logger.Error("Failed to get index schedule configuration: {0}", e.Detail.Message);
                    throw;
                }
                catch (Exception e)
                {
                    logger.Error("Could not get index schedule configuration: {0}", e.Message);
                    throw;
                }
            }
        }

        /// <summary>
        /// Holds the value last returned by SyncInterval, or -1 if SyncInterval has not been read
        /// yet.
        /// </summary>
        public int PreviousSyncInterval { get { return previousSyncInterval; } }

        /// <summary>
        /// Too check if the azure indexer fetching indexing sync interval from product.config or CS
        /// CS is the cloud well known SyncInterval. Setting it in prodect.config would override the CS value
        /// </summary>
        public int SyncInterval
        {
            get
            {
                // -999 is passed as the default. Any negative result, whether it is this default
                // or a configured negative value, makes the service interval be used.
                int interval = new BradaTro.Common.Utilities.ConfigKey("SyncInterval").GetAsInt32(-999);
                if (interval < 0)
                {
                    try
                    {
                        interval = IndexingScheduleInterval;
                        logger.Info("Sync interval in CS: {0}", interval);
                    }
                    catch (Exception e)
                    {
                        // Every exception is caught here, including rethrown service faults, so
                        // reading this property never throws because of the service.
                        logger.Warning("Could not retrieve new schedule interval; CS was unreachable: {0}", e.ToString());
                        if (previousSyncInterval < 0)
                        {
                            // For example, if the service is unreachable on the first read, the
                            // result is 10000. If an earlier read returned 30000, that 30000 is
                            // returned again.
                            interval = 10000; //never connected to CS; go with safe value
                        }
                        else
                        {
                            interval = previousSyncInterval;
                        }
                    }
                }
                else
                {
                    logger.Info("Sync interval in product.config: {0}", interval);
                }
                // The interval is stored whichever source it came from. A value taken from the
                // local config can therefore become the fallback for a later service failure.
                previousSyncInterval = interval;
                return interval;
            }
        }

        public CsAdapter(SettingsChangedEventHandler settingsChangedEventHandler)
        {
            this.settingsChangedEventHandler = settingsChangedEventHandler;
            client = new CSClient();
            // The handler instance is kept in a field because Dispose must unsubscribe that same
            // delegate.
            client.SettingsChanged += settingsChangedEventHandler;
            logger = new Logger("CSAdapter");
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // The client is only released when disposing is true, so a call with false
                    // touches no managed objects.
                    if (client != null)
                    {
                        client.SettingsChanged -= settingsChangedEventHandler;
                        client.Dispose();
                    }
                }
            }
            // The flag is set even when disposing is false, so later calls do nothing.
            disposed = true;
        }

        #region IDisposable Members
        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}

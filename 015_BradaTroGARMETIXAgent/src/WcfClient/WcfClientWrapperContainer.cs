using System;
using BradaTro.GARMETIX.Agent.Core;
using BradaTro.Web.Services.Base;

namespace BradaTro.GARMETIX.Agent.WcfClient {
    /// <summary>
    /// A IClientWrapperContainer implementation that uses ThreadStatic, so that a WcfClientWrapper is instantiated
    /// once only per thread. There could be multiple instances in the AppDomain, with one per thread. There is an
    /// instance of WcfClientWrapper per thread that accesses this class.
    /// </summary>
    public class WcfClientWrapperContainer : IClientWrapperContainer {
        public WcfClientWrapperContainer(IHandshaker handshaker) {
            this.handshaker = handshaker;

        }

        public IClientWrapper Client {
            get {
                //unique per thread reference
                if(clientWrapper == null) {
                    clientWrapper = new WcfClientWrapper(handshaker);
                }
                return clientWrapper;
            }
        }

        /// <summary>
        /// Being static and ThreadStatic, the field is shared by every container on the same
        /// thread. The first container to read Client on a thread decides which handshaker that
        /// thread's wrapper uses. There is no initializer, because a ThreadStatic initializer runs
        /// on one thread only.
        /// </summary>
        [ThreadStatic]
        private static WcfClientWrapper clientWrapper;
        private IHandshaker handshaker;
    }
}

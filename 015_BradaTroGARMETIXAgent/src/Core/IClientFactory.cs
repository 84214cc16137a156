/*
 * Builds clients of type T: resolve an endpoint address from a server base address and
 * authentication flag, then pass it to CreateClient.
 */
using System;

namespace BradaTro.GARMETIX.Agent.Core
{
    public interface IClientFactory<T> : IDisposable
    {
        void Reset();
        string ResolveServiceEndpointAddress(string serverBaseAddress, bool useWindowsAuthentication);
        T CreateClient(string serviceEndpointAddress);
    }
}

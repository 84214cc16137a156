/*
 * Exposes a single IClientWrapper through a read-only Client property.
 */
namespace BradaTro.GARMETIX.Agent.Core
{
    public interface IClientWrapperContainer
    {
        IClientWrapper Client { get; }
    }
}

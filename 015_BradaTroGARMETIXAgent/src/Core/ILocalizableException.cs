/*
 * Implementers expose a LocalizedMessage string through a read-only property.
 */
using System;

namespace BradaTro.GARMETIX.Agent.Core
{
    public interface ILocalizableException
    {
        String LocalizedMessage { get; }
    }
}

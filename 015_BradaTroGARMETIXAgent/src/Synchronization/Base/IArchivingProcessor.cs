/*
 * Turns one ArchivingAction at a time into a result, with a settable Summary; disposable.
 */
using System;
using BradaTro.GARMETIX.Agent.Core;

namespace BradaTro.GARMETIX.Agent.Synchronization.Base
{
    public interface IArchivingProcessor : IDisposable
    { 
        ArchivingActionResult Process(ArchivingAction action);
        ArchivingSummary Summary { get; set; }
    }
}

/*
 * Starts, stops and resets synchronization, and reports progress through the
 * SynchronizationProgress event.
 */
using System;
using BradaTro.GARMETIX.Agent.Core;

namespace BradaTro.GARMETIX.Agent.Synchronization.Base
{
    public interface ISynchronizationManager
    {
        void Start();
        void Stop();

        void ResetState();

        event EventHandler<SynchronizationProgressEventArgs> SynchronizationProgress;
    }
}

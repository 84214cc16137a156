/*
 * A progress event payload carrying a status, counters, and lists of activities and conflicts. All
 * four are set once in the constructor and exposed through getters only.
 */
using System;
using System.Collections.Generic;
using BradaTro.GARMETIX.Agent.Core;

namespace BradaTro.GARMETIX.Agent.Synchronization.Base
{
    public class SynchronizationProgressEventArgs : EventArgs
    {
        private SynchronizationStatus status;
        private SynchronizationCounters counters;
        private List<ActivityInformationDataItem> activities;
        private List<ConflictsDataItem> conflicts;

        /// <summary>
        /// The lists are stored and returned as the same instances passed in, so later changes the
        /// sender makes to them are visible to handlers.
        /// </summary>
        public SynchronizationProgressEventArgs(SynchronizationStatus status, SynchronizationCounters counters, List<ActivityInformationDataItem> activities, List<ConflictsDataItem> conflicts)
        {
            this.status = status;
            this.counters = counters;
            this.activities = activities;
            this.conflicts = conflicts;
        }

        public SynchronizationStatus Status
        {
            get { return status; }
        }

        public SynchronizationCounters Counters
        {
            get {  return counters; }
        }

        public List<ActivityInformationDataItem> Activities
        {
            get { return activities; }
        }

        public List<ConflictsDataItem> Conflicts
        {
            get { return conflicts; }
        }
    }
}

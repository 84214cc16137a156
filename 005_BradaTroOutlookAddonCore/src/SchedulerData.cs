/*
 * Holds a start due time and a stop due time as TimeSpan values; the constructor sets both, and
 * both stay writable afterwards.
 */
using System;

namespace BradaTro.Outlook.Addon.Core
{
    public class SchedulerData
    {
        public TimeSpan StartDueTime { get; set; }
        public TimeSpan StopDueTime { get; set; }

        public SchedulerData(TimeSpan startTime, TimeSpan stopTime)
        {
            StartDueTime = startTime;
            StopDueTime = stopTime;
        }    
    }
}

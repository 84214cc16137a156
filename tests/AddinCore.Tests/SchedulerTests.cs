/*
 * Checks how the archive assistant scheduler turns a weekly schedule window into start and stop
 * delays from the current moment. A subclass fixes the clock at today plus a given time of day and
 * builds the handshake data itself. It parses the window's times onto an arbitrary date, since the
 * expected delays depend only on their time of day. AssertWindow compares both delays of the next
 * scheduled task.
 */
using System;
using BradaTro.Outlook.Addon.Core;
using BradaTro.Web.Services.Base;
using Xunit;

namespace AddinCore.Tests
{
    public class SchedulerTests
    {
        /// <summary>
        /// The scheduler with its server settings and clock given by the test.
        /// </summary>
        private class Scheduler : ArchiveAssistantScheduler
        {
            private readonly DateTime now;

            public Scheduler(string start, string end, TimeSpan timeOfDay, params DayOfWeek[] days)
            {
                now = DateTime.Today + timeOfDay;
                initData = new ArchiveAssistantInitData(new InitialisationData())
                {
                    ImportSettings = new ArchiveAssistant_ImportSettings
                    {
                        Schedule = new ArchiveAssistant_ScheduleSettings { Days = days, StartDate = DateTime.Parse("2001-01-01 " + start), EndDate = DateTime.Parse("2001-01-01 " + end) }
                    }
                };
            }

            /// <summary>
            /// Does nothing, so the initData set in the constructor stays the scheduler's settings.
            /// </summary>
            public override void ReinitializeSettings() { }
            public override DateTime GetCurrentTime() => now;
            public override TimeSpan GetCurrentTimeOfDay() => now.TimeOfDay;
        }

        private static readonly DayOfWeek today = DateTime.Today.DayOfWeek;
        private static readonly DayOfWeek tomorrow = DateTime.Today.AddDays(1).DayOfWeek;

        private static void AssertWindow(Scheduler scheduler, TimeSpan start, TimeSpan stop)
        {
            var data = scheduler.GetNextScheduledTask();
            Assert.Equal(start, data.StartDueTime);
            Assert.Equal(stop, data.StopDueTime);
        }

        [Fact]
        public void WindowOfTodayOrALaterDayStartsAtItsStartAndStopsAtItsEnd()
        {
            // At 08:00 a 09:00–17:00 window of today starts in 1 hour and stops in 9. At 10:00 it
            // is already open, so it starts now and stops in 7. For tomorrow, at 10:00, it starts
            // in 24 − 10 + 9 = 23 hours and stops at 24 − 10 + 17 = 31.
            AssertWindow(new Scheduler("09:00", "17:00", TimeSpan.FromHours(8), today), TimeSpan.FromHours(1), TimeSpan.FromHours(9));
            AssertWindow(new Scheduler("09:00", "17:00", TimeSpan.FromHours(10), today), TimeSpan.Zero, TimeSpan.FromHours(7));
            AssertWindow(new Scheduler("09:00", "17:00", TimeSpan.FromHours(10), tomorrow), TimeSpan.FromHours(23), TimeSpan.FromHours(31));
        }

        [Fact]
        public void WindowPassedTodayIsTakenAWeekLater()
        {
            // At 18:00 today's window has passed, so the next is the same weekday a week on: 168 −
            // 18 + 9 = 159 = 7·24 − 9 hours to start, and 168 − 18 + 17 = 167 = 7·24 − 1 to stop.
            AssertWindow(new Scheduler("09:00", "17:00", TimeSpan.FromHours(18), today), TimeSpan.FromHours(7 * 24 - 9), TimeSpan.FromHours(7 * 24 - 1));
        }

        [Fact]
        public void OvernightWindowRunsFromMidnightToItsEndToday()
        {
            // At 03:00, inside a 22:00–06:00 window, the run starts now and stops at 06:00, three
            // hours on, instead of waiting for 22:00.
            AssertWindow(new Scheduler("22:00", "06:00", TimeSpan.FromHours(3), today), TimeSpan.Zero, TimeSpan.FromHours(3));
        }
    }
}

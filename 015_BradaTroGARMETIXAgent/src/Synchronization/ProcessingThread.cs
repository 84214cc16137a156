/*
 * Runs a delegate repeatedly on its own thread, which the constructor starts at once. The thread
 * calls runOnce, waits the start delay, then either calls f once when the period is zero or loops,
 * waiting at least the period after each call ends. A single AutoResetEvent wakes the wait for
 * both Stop and Period changes, and stopWasCalled tells them apart. Join and JoinAll abort threads
 * that outlast their timeout.
 */
using System;
using System.Linq;
using System.Threading;

namespace BradaTro.GARMETIX.Agent.Synchronization
{
    public class ProcessingThread
    {
        private bool stopWasCalled;
        private AutoResetEvent periodEvent;
        private Thread thread;
        private ThreadStart f;
        private TimeSpan period;
        private int startDelay;
        private Action<ProcessingThread> runOnce;

        /// <summary>
        /// Sets the sleeping period between executions and wakes up the waiting thread.
        /// </summary>
        public TimeSpan Period
        {
            get
            {
                return period;
            }
            set
            {
                period = value;
                periodEvent.Set();
            }
        }
        
        /// <summary>
        /// Unlike the Period setter, this does not signal the event. A running wait keeps its old
        /// timeout and applies the new period only when it recomputes the remaining time.
        /// </summary>
        public void SetPeriod(TimeSpan period)
        {
            this.period = period;
        }

        public ProcessingThread(string name, bool isBackground, TimeSpan period, ThreadStart f, int startDelay = 0, Action<ProcessingThread> runOnce = null)
        {
            this.f = f;
            this.runOnce = runOnce;
            this.period = period;
            this.startDelay = startDelay;
            stopWasCalled = false;
            periodEvent = new AutoResetEvent(false);
            thread = new Thread(Run);
            thread.Name = name;
            thread.IsBackground = isBackground;
            thread.Start();
        }

        private void Run()
        {
            if (runOnce != null)
            {
                runOnce(this);
            }

            // startDelay is in milliseconds, and a Period change or Stop ends it early. Stop then
            // skips the loop, but not the single call made when the period is zero.
            if (startDelay > 0)
            {
                periodEvent.WaitOne(startDelay);
            }
            if (period.Equals(TimeSpan.Zero))
            {
                f(); return;
            }

            while (!stopWasCalled)
            {

                periodEvent.Reset();
                do
                    f(); // will be called with at least 'period' as frequency
                while (Wait() == false);
            }
        }

        /// <summary>
        /// Returns true only after Stop. Timing starts when f returns: with a 10 s period, setting
        /// Period to 4 s after 3 s wakes the loop with 1 s left. A negative period returns false at
        /// once.
        /// </summary>
        private bool Wait()
        {
            DateTime iterStart = DateTime.Now;
            TimeSpan timeToWait = period;

            while (timeToWait.CompareTo(TimeSpan.Zero) > 0) //should work even in (unlikely?) case DateTime.Now is changed in between
            {
                periodEvent.WaitOne(timeToWait);

                //if stop was called, stop the thread
                if (stopWasCalled)
                {
                    return true;
                }

                timeToWait = iterStart + period - DateTime.Now;
            }
            return false; //this will ensure the execution period is >= this.period

        }

        //call to stop the execution
        public void Stop()
        {
            stopWasCalled = true;
            periodEvent.Set();
        }        

        /// <summary>
        /// The timeout is in milliseconds. A thread still running after it is aborted, and false is
        /// returned.
        /// </summary>
        public bool Join(int timeout)
        {
            if (thread.Join(timeout)) return true;
            thread.Abort();
            return false;
        }

        /// <summary>
        /// All threads share one deadline. With a timeout of 5000 and a first join taking 4000 ms,
        /// the next thread gets about 1000 ms, and threads reached after the deadline are aborted
        /// if still alive.
        /// </summary>
        public static void JoinAll(ProcessingThread[] threads, int timeout)
        {
            DateTime endTime = DateTime.Now.AddMilliseconds((double)timeout);
            foreach (var thr in threads)
            {
                TimeSpan waitFor = endTime - DateTime.Now;
                if (waitFor.CompareTo(TimeSpan.Zero) <= 0)
                {
                    if (thr.thread.IsAlive)
                        thr.thread.Abort();
                }
                else if (!thr.thread.Join(waitFor))
                    thr.thread.Abort();
            }
        }
    }
}

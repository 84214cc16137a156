/*
 * Tests the retry loop of an archiving operation without a progress dialog: a subclass records the
 * delays it would sleep instead of sleeping, and exposes the blocking decision with a chosen retry
 * count. The first test checks that service connection errors are retried with growing delays
 * while other errors propagate at once. The second checks which errors and settings make the loop
 * block.
 */
using System;
using System.Collections.Generic;
using BradaTro.Outlook.Addon.Core;
using BradaTro.Outlook.Addon.Core.Properties;
using Xunit;

namespace AddinCore.Tests
{
    public class RetryTests
    {
        /// <summary>
        /// An operation without a progress dialog: the archive assistant's kind.
        /// </summary>
        private class Operation : ArchivingOperation
        {
            public Operation() : base(null) { }
        }

        /// <summary>
        /// The retry loop, keeping the delays it would sleep instead of sleeping them.
        /// </summary>
        private class Retry : RetryableFunction<int>
        {
            public readonly List<TimeSpan> Delays = new List<TimeSpan>();

            public Retry(Func<int> function) : base(new Operation(), function) { }

            /// <summary>
            /// Recording instead of sleeping keeps the test fast, and the list holds one entry per
            /// sleep, so its length is the number of retries.
            /// </summary>
            protected override void Sleep(bool isArchiveAssistant) => Delays.Add(CalculateSleepDuration(isArchiveAssistant));

            public bool Blocks(Exception error, int retryCount)
            {
                // RetryCount is set directly so a test can put the loop at any attempt, such as
                // the configured maximum, without failing that many times.
                RetryCount = retryCount;
                return ShouldBlock(error, false);
            }
        }

        [Fact]
        public void ServiceErrorsAreRetriedWithGrowingDelaysAndOtherErrorsAreNot()
        {
            int calls = 0;
            // Calls 1 and 2 throw and call 3 returns 3, so there are two retries: the first delay
            // is the initial setting, and the second is the initial setting times the
            // exponentiation setting.
            var retry = new Retry(() => ++calls < 3 ? throw new ServiceConnectException("http://127.0.0.1/") : calls);
            Assert.Equal(3, retry.Execute());
            var initial = Settings.Default.ArchiveAssistantRetryableDelayInitial;
            Assert.Equal(new[] { initial, TimeSpan.FromMilliseconds(initial.TotalMilliseconds * Settings.Default.ArchiveAssistantRetryableDelayExponentiation) }, retry.Delays);

            var failing = new Retry(() => throw new InvalidOperationException());
            Assert.Throws<InvalidOperationException>(() => failing.Execute());
            Assert.Empty(failing.Delays);
        }

        [Fact]
        public void WithADialogLicenceAndExhaustedRetriesBlock()
        {
            var retry = new Retry(() => 0);
            Settings.Default.AutoRetryArchivingOperationOnError = true;
            try
            {
                Assert.False(retry.Blocks(new ServiceConnectException(), 0));
                Assert.True(retry.Blocks(new LicenseExpiredException(), 0));
                Assert.True(retry.Blocks(new ServiceConnectException(), Settings.Default.RetryableAttemptsMax));
                Settings.Default.AutoRetryArchivingOperationOnError = false;
                Assert.True(retry.Blocks(new ServiceConnectException(), 0));
            }
            finally
            {
                // The settings are process-wide, so Reset restores what the test changed before
                // other tests read them.
                Settings.Default.Reset();
            }
        }
    }
}

/*
 * Tests for MediaSuite.Core's progress queue, loading status events and file helpers. The queue
 * tests use a ProgressItem subclass whose work is a delegate. Run starts the queue, optionally
 * acts on it while it runs, and blocks until ProgressQueueCompleted arrives. The tests then check
 * the queue's end state and which items ran. LoadingStatus tests record, in order, the events that
 * the static begin and end calls raise on every instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using MediaSuite.Core;
using Xunit;

namespace RingFactory.Tests
{
    public class ProgressItemQueueTests
    {
        /// <summary>
        /// Process runs the Work delegate and sets Ran first, so a test can tell whether the queue
        /// ever reached this item, even when the delegate throws. Report lets the delegate set
        /// CompletedBytes from outside the item.
        /// </summary>
        private class WorkItem : ProgressItem
        {
            public Action<WorkItem> Work;
            public bool Ran;

            protected override void Process()
            {
                Ran = true;
                Work(this);
            }

            public void Report(double bytes)
            {
                CompletedBytes = bytes;
            }
        }

        /// <summary>
        /// Starts the queue, does whileRunning and waits for ProgressQueueCompleted; returns how often it came
        /// </summary>
        internal static int Run(ProgressItemQueue queue, Action whileRunning = null)
        {
            // The counter uses Interlocked because the handler may run on another thread while Run
            // waits on the event.
            int completions = 0;
            ManualResetEventSlim completed = new ManualResetEventSlim();
            queue.ProgressQueueCompleted += (sender, e) =>
            {
                Interlocked.Increment(ref completions);
                completed.Set();
            };

            // whileRunning runs only after the start call, so it can act on an item that is
            // already running.
            queue.StartCurrentItem();
            whileRunning?.Invoke();
            Assert.True(completed.Wait(TimeSpan.FromSeconds(30)));
            // The pause after the first completion gives a second ProgressQueueCompleted time to
            // arrive, so the returned count exposes duplicates. Each test expects exactly 1.
            Thread.Sleep(100);
            return completions;
        }

        [Fact]
        public void RunsItemsToTheEnd()
        {
            ProgressItemQueue queue = new ProgressItemQueue();
            // Each item has 4 total bytes and reports all 4, so the expected PercentComplete after
            // both is 100.0.
            WorkItem first = new WorkItem { TotalBytes = 4, Work = item => item.Report(4) };
            WorkItem second = new WorkItem { TotalBytes = 4, Work = item => { item.Report(2); item.Report(4); } };
            queue.Add(first);
            queue.Add(second);

            Assert.Equal(1, Run(queue));
            Assert.True(second.Ran);
            Assert.Equal(100.0, queue.PercentComplete);
            Assert.Null(queue.ErrorMessage);
            Assert.False(queue.Canceled);
        }

        [Fact]
        public void FailingItemEndsTheQueueWithItsMessage()
        {
            ProgressItemQueue queue = new ProgressItemQueue();
            WorkItem next = new WorkItem { Work = item => { } };
            // The exception message is expected to become the queue's ErrorMessage, with Canceled
            // false and the next item never run.
            queue.Add(new WorkItem { TotalBytes = 1, Work = item => { throw new IOException("The disk is full."); } });
            queue.Add(next);

            Assert.Equal(1, Run(queue));
            Assert.Equal("The disk is full.", queue.ErrorMessage);
            Assert.False(queue.Canceled);
            Assert.False(next.Ran);
        }

        [Fact]
        public void StoppedItemCancelsTheQueue()
        {
            ProgressItemQueue queue = new ProgressItemQueue();
            ManualResetEventSlim started = new ManualResetEventSlim();
            queue.Add(new WorkItem
            {
                TotalBytes = 1,
                Work = item =>
                {
                    started.Set();
                    // The item polls IsStopped every 5 ms, then throws as an aborted transfer
                    // would. The test expects this to count as a cancel, with no error message.
                    while (!item.IsStopped)
                    {
                        Thread.Sleep(5);
                    }

                    // what an aborted transfer throws is no failure
                    throw new IOException("The request was aborted.");
                }
            });

            Assert.Equal(1, Run(queue, () =>
            {
                // Stopping only after the item signals that it has started makes the stop hit a
                // running item.
                Assert.True(started.Wait(TimeSpan.FromSeconds(30)));
                queue.StopCurrentItem();
            }));
            Assert.True(queue.Canceled);
            Assert.Null(queue.ErrorMessage);
        }
    }

    public class LoadingStatusTests
    {
        [Fact]
        public void EveryInstanceHearsBeginChangeAndEnd()
        {
            List<string> heard = new List<string>();
            LoadingStatus[] statuses = { new LoadingStatus(), new LoadingStatus() };
            for (int i = 0; i < statuses.Length; i++)
            {
                string name = "status" + i;
                statuses[i].BeginStatus += (sender, args) => heard.Add(name + " begin " + args.Text);
                statuses[i].ChangeStatus += (sender, args) => heard.Add(name + " change " + args.Text);
                statuses[i].EndStatus += (sender, args) => heard.Add(name + " end");
            }

            // The first begin raises begin on every instance. The nested second begin raises
            // change with its own text. Ending "loading" leaves "saving" open, which raises change
            // again. Ending the last one raises end.
            Guid loading = LoadingStatus.BeginLoadingStatus("Loading Audio Data");
            Guid saving = LoadingStatus.BeginLoadingStatus("Saving Ringtone Data");
            LoadingStatus.EndLoadingStatus(loading);
            LoadingStatus.EndLoadingStatus(saving);

            Assert.Equal(new[]
            {
                "status0 begin Loading Audio Data", "status1 begin Loading Audio Data",
                "status0 change Saving Ringtone Data", "status1 change Saving Ringtone Data",
                "status0 change Saving Ringtone Data", "status1 change Saving Ringtone Data",
                "status0 end", "status1 end"
            }, heard);
            // Keeps both instances reachable until after the assertions, so neither can be
            // collected while the static calls raise events.
            GC.KeepAlive(statuses);
        }
    }

    public class FileTests
    {
        [Fact]
        public void UpConvertBytesPicksTheUnit()
        {
            // The invariant culture makes the decimal separator a dot in the expected strings.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

            Assert.Equal("512 bytes", FileUtil.UpConvertBytes(512, true));
            // 1572864 is 1.5 × 1048576. Passing true keeps the fraction, "1.5 MB", while false
            // rounds it to "2 MB".
            Assert.Equal("1.5 MB", FileUtil.UpConvertBytes(1572864, true));
            Assert.Equal("2 MB", FileUtil.UpConvertBytes(1572864, false));
        }

        [Fact]
        public void FixFolderPathEndsInOneSeparator()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ringtones");

            // A path with or without a trailing separator should come back ending in exactly one.
            Assert.Equal(folder + Path.DirectorySeparatorChar, FileUtil.FixFolderPath(folder));
            Assert.Equal(folder + Path.DirectorySeparatorChar, FileUtil.FixFolderPath(folder + Path.DirectorySeparatorChar));
        }

        [Fact]
        public void GetTempFileGivesANewPathWithTheExtension()
        {
            // Two calls should give distinct ".wav" paths in an existing folder, with no file
            // created yet.
            string first = TempManager.GetTempFile("wav");
            string second = TempManager.GetTempFile("wav");

            Assert.NotEqual(first, second);
            Assert.Equal(".wav", Path.GetExtension(first));
            Assert.True(Directory.Exists(Path.GetDirectoryName(first)));
            Assert.False(File.Exists(first));
        }
    }
}

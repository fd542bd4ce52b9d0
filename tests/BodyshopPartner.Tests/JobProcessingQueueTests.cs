/*
 * Checks that jobs leave JobProcessingQueue when they fail. It enqueues two items whose .env paths
 * lie in a folder that is never created. It then polls the private static _jobs queue, reached by
 * reflection and locked while read, for up to ten seconds until none of the queued paths starts
 * with that folder.
 */
using BodyshopPartner.Models;
using BodyshopPartner.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

namespace BodyshopPartner.Tests
{
    public class JobProcessingQueueTests
    {
        [Fact]
        public void JobsThatFailLeaveTheQueue()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var jobs = (Queue<DTO_QueueItem>)typeof(JobProcessingQueue).GetField("_jobs", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

            JobProcessingQueue.Enqueue(new DTO_QueueItem() { FilePath = Path.Combine(folder, "EST1.env") });
            JobProcessingQueue.Enqueue(new DTO_QueueItem() { FilePath = Path.Combine(folder, "EST2.env") });

            Assert.True(SpinWait.SpinUntil(() => { lock (jobs) { return !jobs.Any(j => j.FilePath.StartsWith(folder)); } }, 10000));
        }
    }
}

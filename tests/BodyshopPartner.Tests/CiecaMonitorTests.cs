/*
 * Checks that a CIECAMonitor watching a fresh temporary folder queues a newly written .env file
 * but not the .lin file written beside it. The test reaches JobProcessingQueue's private static
 * _jobs queue by reflection and locks that queue object whenever it reads it.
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
    public class CiecaMonitorTests
    {
        [Fact]
        public void CiecaMonitorQueuesNewFilesets()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The queue is static and shared by every test in the process, so the first check
            // looks for this test's own .env path rather than counting entries.
            var jobs = (Queue<DTO_QueueItem>)typeof(JobProcessingQueue).GetField("_jobs", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            using (new CIECAMonitor(folder))
            {
                var envPath = Path.Combine(folder, "EST2.env");
                File.WriteAllText(envPath, "");
                File.WriteAllText(Path.Combine(folder, "EST2.lin"), "");

                // Polls for up to ten seconds before the test fails.
                Assert.True(SpinWait.SpinUntil(() => { lock (jobs) { return jobs.Any(j => j.FilePath == envPath); } }, 10000));
                lock (jobs)
                {
                    Assert.DoesNotContain(jobs, j => j.FilePath.EndsWith(".lin"));
                }
            }
            Directory.Delete(folder, true);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Azure.ResourceManager.Automation;
using Evmeto.RunbookStudio.Cloud;
using Evmeto.RunbookStudio.Cloud.Core;
using Evmeto.RunbookStudio.Models;
using Xunit;

namespace EvmetoRunbookStudio.Tests.Cloud
{
    public class JobTests
    {
        /// <summary>
        /// Name is mandatory, so a job without it fails. Count defaults to 2, so the script writes
        /// "Count is 2" and "Total: 5" (2 + 3); with Count 4 it writes "Total: 7".
        /// </summary>
        private const string Script = @"param(
    [Parameter(Mandatory = $true)]
    [string] $Name,
    [int] $Count = 2
)
# greets and counts
Write-Output ""Hello, $Name""
Write-Verbose -Message ""Count is $Count""
Write-Warning 'careful'
$total = $Count + 3
Write-Output ""Total: $($total)""";

        [Fact]
        public async Task TestJobRunsTheDraftWithItsParametersUntilItCompletes()
        {
            using (var cloud = new StandInAccount())
            {
                await cloud.CreateRunbook("Count", Script);
                var client = new AutomationTestJobResourceClient(cloud.Arm.GetAutomationRunbookResource(cloud.RunbookId("Count")));

                // Only Name is passed, so Count takes its default of 2.
                var started = await client.StartTestJob(parameters: new Dictionary<string, string> { ["Name"] = "Ada" });
                // The start call returns while the job is still New, so the run happens after it
                // and has to be polled.
                Assert.Equal(JobStatus.New, started.Status);
                var seen = new List<JobStatus>();
                var job = await Poll(client.GetTestJob, x => x.Status, seen);

                Assert.Equal(JobStatus.Completed, job.Status);
                // Running must show up in at least one poll, which relies on the 20 ms gap between
                // reads.
                Assert.Contains(JobStatus.Running, seen);
                var streams = await client.ListTestJobStreams();
                // The two Output lines must come back in the order the script wrote them.
                Assert.Equal(new[] { "Hello, Ada", "Total: 5" }, streams.Where(x => x.StreamType == JobStreamType.Output).Select(x => x.StreamText));
                Assert.Equal("Count is 2", streams.Single(x => x.StreamType == JobStreamType.Verbose).StreamText);
                Assert.Equal("careful", streams.Single(x => x.StreamType == JobStreamType.Warning).StreamText);
                // A single stream fetched by the id of the first listed stream gives the first
                // Output line.
                Assert.Equal("Hello, Ada", (await client.GetTestJobStream(streams[0].JobStreamId)).StreamText);
            }
        }

        [Fact]
        public async Task TestJobWithoutAMandatoryParameterFails()
        {
            using (var cloud = new StandInAccount())
            {
                await cloud.CreateRunbook("Count", Script);
                var client = new AutomationRunbookResourceClient(cloud.Arm.GetAutomationRunbookResource(cloud.RunbookId("Count")));

                // No parameters are passed, so the mandatory Name is missing.
                await client.StartTestJob();
                var job = await Poll(client.GetTestJob, x => x.Status, new List<JobStatus>());

                Assert.Equal(JobStatus.Failed, job.Status);
                // The failure message names the missing parameter.
                Assert.Contains("Name", job.Exception);
                // The only stream written is one Error stream; no output comes before the failure.
                Assert.Equal(JobStreamType.Error, (await client.GetTestJobStreamsAsync()).Single().StreamType);
            }
        }

        [Fact]
        public async Task JobOfThePublishedRunbookWritesItsOutput()
        {
            using (var cloud = new StandInAccount())
            {
                await cloud.CreateRunbook("Count", Script, publish: true);

                var started = await new AutomationAccountResourceClient(cloud.Resource)
                    .StartJobAsync("Count", null, new Dictionary<string, string> { ["Name"] = "Grace", ["Count"] = "4" });
                // The job identifier is rebuilt from the subscription, group, account and job name
                // of the started job.
                var jobId = AutomationJobResource.CreateResourceIdentifier(started.SubscriptionId.ToString("D"), started.ResourceGroupName, started.AutomationAccountName, started.JobName);
                var client = new AutomationJobResourceClient(cloud.Arm.GetAutomationJobResource(jobId));
                var job = await Poll(client.GetRunbookJob, x => x.Status, new List<JobStatus>());

                Assert.Equal(JobStatus.Completed, job.Status);
                Assert.Equal("Count", job.RunbookName);
                // The filter is sent to the service, so only Output streams are returned.
                var output = await client.GetJobStreams("properties/streamType eq 'Output'");
                Assert.Equal(new[] { "Hello, Grace", "Total: 7" }, output.Select(x => x.StreamText));
            }
        }

        /// <summary>Reads the job until it ends, noting each status seen.</summary>
        private static async Task<T> Poll<T>(Func<Task<T>> read, Func<T, JobStatus> status, List<JobStatus> seen)
        {
            // The polling deadline is 20 seconds from now.
            var until = DateTime.UtcNow.AddSeconds(20);
            while (true)
            {
                var job = await read();
                // Every read is recorded, including the final one, so callers can check
                // intermediate states such as Running.
                seen.Add(status(job));
                // The job is returned at the deadline even if it has not stopped. A stuck job then
                // fails the status assertion instead of hanging the test.
                if (status(job).IsStopped() || DateTime.UtcNow > until)
                    return job;
                // 20 ms between reads.
                await Task.Delay(20);
            }
        }
    }
}

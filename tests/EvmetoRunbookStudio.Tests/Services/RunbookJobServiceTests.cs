/*
 * Runs a published runbook on an Automation account provided by the tests' Cloud namespace.
 * RunbookJobService is refreshed repeatedly until the job completes, and the test checks that
 * output, error and warning records end up in separate lists. The script takes a Name parameter
 * and writes two outputs, one error and one warning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Azure.ResourceManager.Automation;
using Evmeto.RunbookStudio.Cloud.Core;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services.Core;
using EvmetoRunbookStudio.Tests.Cloud;
using Xunit;

namespace EvmetoRunbookStudio.Tests.Services
{
    public class RunbookJobServiceTests
    {
        private const string Script = @"param([string] $Name)
Write-Output ""Hello, $Name""
Write-Error 'no disk'
Write-Warning 'low memory'
Write-Output 'done'";

        [Fact]
        public async Task JobStreamsAreReadUntilTheJobCompletes()
        {
            using (var cloud = new StandInAccount())
            {
                var runbook = await cloud.CreateRunbook("Greet", Script, publish: true);
                var started = await new AutomationAccountResourceClient(cloud.Resource)
                    .StartJobAsync("Greet", null, new Dictionary<string, string> { ["Name"] = "Ada" });
                // The job's resource id is put together from the subscription, resource group,
                // account and job name returned when the job was started.
                var jobId = AutomationJobResource.CreateResourceIdentifier(started.SubscriptionId.ToString("D"), started.ResourceGroupName, started.AutomationAccountName, started.JobName);

                using (var service = new RunbookJobService(runbook, started, new AutomationJobResourceClient(cloud.Arm.GetAutomationJobResource(jobId))))
                {
                    // Polling stops when the job reaches a stopped state or after 20 seconds,
                    // whichever comes first.
                    var until = DateTime.UtcNow.AddSeconds(20);
                    do
                    {
                        await service.Refresh();
                    }
                    while (!service.RunbookJob.Status.IsStopped() && DateTime.UtcNow < until && await Delay());

                    Assert.Equal(JobStatus.Completed, service.RunbookJob.Status);
                    Assert.Equal("Greet", service.RunbookName);
                    // Output records are sorted by CreateTime, so the comparison follows the order
                    // in which the script wrote them.
                    Assert.Equal(new[] { "Hello, Ada", "done" }, service.OutputStreams.Items.OrderBy(x => x.CreateTime).Select(x => x.StreamText));
                    Assert.Contains("no disk", service.ErrorStreams.Items.Single().StreamText);
                    Assert.Contains("low memory", service.WarningStreams.Items.Single().StreamText);
                }
            }
        }

        private static async Task<bool> Delay()
        {
            await Task.Delay(50);
            return true;
        }
    }
}

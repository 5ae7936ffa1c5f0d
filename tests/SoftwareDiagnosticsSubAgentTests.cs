/*
 * Checks that StartAgent keeps running until SignalAgentToCloseAsync is awaited, and that
 * GetAsyncResult swallows a task's failure unless throwOnError is true.
 */
using System;
using System.Threading.Tasks;
using Torritix.SupportAssist.Client.Utilities;
using Xunit;

namespace Torritix.SupportAssist.Client.Agent.SoftwareDiags.Tests
{
    public class SoftwareDiagnosticsSubAgentTests
    {
        [Fact]
        public async Task StartAgentReturnsAfterSignalToClose()
        {
            ISoftwareDiagnosticsSubAgent agent = new SoftwareDiagnosticsSubAgent();
            Task running = Task.Run(agent.StartAgent);
            // After half a second StartAgent is expected to still be blocked, since it should
            // return only after the close signal.
            await Task.Delay(500);
            Assert.False(running.IsCompleted);

            await agent.SignalAgentToCloseAsync();
            await running.WaitAsync(TimeSpan.FromSeconds(30));
            agent.DisposeAgent();
        }

        [Fact]
        public void GetAsyncResultRethrowsOnlyWhenAsked()
        {
            Task faulted = Task.FromException(new InvalidOperationException("failed"));
            // With false the faulted task's exception must not escape.
            faulted.GetAsyncResult(throwOnError: false);
            Assert.Throws<InvalidOperationException>(() => faulted.GetAsyncResult(throwOnError: true));
        }
    }
}

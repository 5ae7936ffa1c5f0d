/*
 * Runs the built program as two child processes to check that a second copy started while the
 * first runs exits with no output, and that a DisposeAgent line written to the first one's
 * standard input makes it exit with code 0 after printing its signal status and logging its start
 * and exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace Torritix.SupportAssist.Client.Agent.SoftwareDiags.Tests
{
    public class ProgramTests
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);

        private static Process StartProgram()
        {
            // Running the assembly through dotnet with redirected input and output lets the test
            // send event names and read console lines.
            ProcessStartInfo startInfo = new("dotnet", [typeof(Program).Assembly.Location])
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            return Process.Start(startInfo);
        }

        [Fact]
        public async Task RunsOnceAndExitsOnDisposeAgentEvent()
        {
            string logPath = Path.Combine(AppContext.BaseDirectory, "SoftwareDiagnostics.log");
            // Deleting the log first keeps lines from earlier runs from satisfying the log
            // assertions.
            File.Delete(logPath);
            using Process first = StartProgram();
            string started = await first.StandardOutput.ReadLineAsync().WaitAsync(Timeout);
            Assert.Equal("SupportAssist Software diagnostics sub agent started", started);

            using Process second = StartProgram();
            Assert.True(second.WaitForExit(Timeout));
            Assert.Equal("", second.StandardOutput.ReadToEnd());

            first.StandardInput.WriteLine("DisposeAgent");
            Assert.True(first.WaitForExit(Timeout));
            Assert.Contains("exiting Software diagnostics sub agent. signal status:True", first.StandardOutput.ReadToEnd());
            Assert.Equal(0, first.ExitCode);
            string log = File.ReadAllText(logPath);
            Assert.Contains("Initializing the software diagnostics sub-agent...", log);
            Assert.Contains("Software Diagnostics sub agent exited", log);
        }
    }
}

using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.SupportAssist.Client.Utilities;
using Torritix.UnifiedAgent.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.SupportAssist.Client.Agent.SoftwareDiags
{
    public interface ISoftwareDiagnosticsSubAgent
    {
        void StartAgent();

        Task SignalAgentToCloseAsync();

        void DisposeAgent();
    }

    [SupportedOSPlatform("windows")]
    public sealed class SoftwareDiagnosticsSubAgent : ISoftwareDiagnosticsSubAgent
    {
        /// <summary>
        /// Holds the product name
        /// </summary>
        private const string ProductName = "SupportAssistSoftwareDiagnosticsSubAgent";

        /// <summary>
        /// Holds the agent service name
        /// </summary>
        private const string ServiceName = "SupportAssist.SoftwareDiagnosticsSubAgent";

        /// <summary>
        /// Holds the unique guid to be used for logging
        /// </summary>
        private static readonly Guid UniqueAgentGuid = new Guid("{27F266D5-58F4-4D72-B26C-0AFDC963CF7C}");

        /// <summary>
        /// Holds the GUID for the Agent singleton mutex.
        /// This should be different than the mutex of the main agent, so that both processes can run on the same machine.
        /// </summary>
        private static readonly Guid UserProcessMutexGuid = new Guid("{c3b023c4-5c63-4126-a1dd-04d5b27bd1cd}");

        private static readonly ILogger logger = LogManager.GetLogger(typeof(SoftwareDiagnosticsSubAgent), null);


        /// <summary>
        /// Holds the framework agent instance
        /// </summary>
        private Torritix.Client.Framework.Agent.Agent _agent { get; set; }

        /// <summary>
        /// Holds agent wrapper instance
        /// </summary>
        private IAgentWrapper _agentWrapper { get; set; }

        /// <summary>
        /// Holds Event Reset object to wait till agent exits
        /// </summary>
        private readonly AutoResetEvent _swDiagsAgentAutoResetEvent = new(false);

        /// <summary>
        /// Constructor
        /// </summary>
        public SoftwareDiagnosticsSubAgent()
        {
            UnifiedAgentConfig agentConfig = GetSoftwareDiagsSubAgentConfig();

            // Creates the framework agent
            _agent = new(agentConfig);

            _agentWrapper ??= new AgentWrapper();
        }

        /// <summary>
        /// Method to start agent
        /// </summary>
        public void StartAgent()
        {
            // The framework agent runs on its own thread. This call only launches it, so readiness
            // is polled below.
            _agent.StartThread();

            // Set max threads required for the agent
            SystemUtility.SetMaxThreadsInThreadPool();
            logger.Info($"Software diagnostics agent started with thread id: {Environment.CurrentManagedThreadId}");

            // This lets the framework request shutdown. The handler sets the exit event and
            // releases the wait at the end of this method.
            _agent.RegisterForEvent("DisposeAgent", DisposeSWDiagsAgent);

            // Spins with no timeout. If IsStarted never returns true, this thread never reaches
            // the exit wait.
            while (!_agentWrapper.IsStarted(_agent))
            {
                Thread.Yield();
            }

            logger.Info("SupportAssist software diagnostics sub agent started");
            logger.Info("Waiting Signal to exit software diagnostics sub agent.");
            Console.WriteLine("SupportAssist Software diagnostics sub agent started");
            Console.WriteLine("Waiting Signal to exit for software diagnostics sub agent.");

            // The event is created unsignaled, so this blocks until SignalAgentToCloseAsync calls
            // Set. With no timeout, it can only return true.
            var swDiagsExitSignalStatus = _swDiagsAgentAutoResetEvent.WaitOne();
            Console.WriteLine($"exiting Software diagnostics sub agent. signal status:{swDiagsExitSignalStatus}");
            logger.Info($"exiting Software diagnostics sub agent. signal status:{swDiagsExitSignalStatus}");
        }

        /// <summary>
        /// Gets executed when agent publishes event to dispose
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event args sent from agent</param>
        private void DisposeSWDiagsAgent(object sender, EventManagerArgs e)
        {
            DisposeAgent();
        }

        /// <summary>
        /// Sets a async event to signal agent to close.
        /// </summary>
        /// <returns></returns>
        public Task SignalAgentToCloseAsync()
        {
            // AutoResetEvent keeps one Set until it is consumed. A signal sent before StartAgent
            // reaches its wait still ends that wait at once.
            _swDiagsAgentAutoResetEvent?.Set();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Dispose and cleanup of agent instance
        /// </summary>
        public void DisposeAgent()
        {
            try
            {
                logger.Info("Software Diags agent disposed");
                // Signal first so the blocked StartAgent returns even if stopping the thread
                // fails. With throwOnError false, a fault here does not skip the cleanup below.
                SignalAgentToCloseAsync().GetAsyncResult(throwOnError: false);
                // Stop the thread before Dispose. Clearing the field makes a second call, from the
                // event and then from ProcessExit, skip both steps.
                _agent?.StopThread();
                _agent?.Dispose();
                _agent = null;
            }
            catch (Exception ex)
            {
                logger.Error("Error occured while disposing Agent" + ex.Message);
            }
        }

        /// <summary>
        /// Creates agent config used to initialize agent
        /// </summary>
        /// <returns></returns>
        private static UnifiedAgentConfig GetSoftwareDiagsSubAgentConfig()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            // The first GUID tags logging. The second names the singleton mutex. Only the listed
            // plugin patterns load, and unelevated execution is allowed.
            UnifiedAgentConfig unifiedAgentConfig = new(UniqueAgentGuid, UserProcessMutexGuid)
            {
                ProductName = ProductName,
                ProductVersion = fileVersionInfo.FileVersion,
                ServiceName = ServiceName,
                PluginWildcards = 
                new string[] { 
                    "Torritix.Client.Framework.Plugin.*dll", 
                    "Torritix.SupportAssist.Client.Plugin.SoftwareRemediation.dll" },
                AllowUnelevatedExecution = true,
                PluginsToPublish = new List<Guid> { new Guid("{F88D97AD-D8D2-4103-9688-3B857D027DB1}") },
                LogPrefixName = "SoftwareDiagnostics",
                ValidCertificateHashes = PluginsInformation.CertificateHash,
            };

            return unifiedAgentConfig;
        }
    }
}

/*
 * Runs the software diagnostics sub-agent as a single instance per assembly GUID. Main creates the
 * agent, then blocks in StartAgentService until the agent signals exit, and only then releases the
 * single-instance mutex. A process-exit handler disposes the agent and clears the shared static
 * field.
 */
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Utilities;
using Microsoft.Win32;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Principal;

namespace Torritix.SupportAssist.Client.Agent.SoftwareDiags
{
    [SupportedOSPlatform("windows")]
    public static class Program
    {
        private static readonly ILogger logger = LogManager.GetLogger(typeof(Program), null);
        private static ISoftwareDiagnosticsSubAgent _softwareDiagsAgent = null;

        /// <summary>
        /// Entry point for the software diagnostics sub-agent
        /// </summary>
        public static void Main(string[] args)
        {
            // Indexing [0] throws if the assembly has no GuidAttribute; when the GUID is already
            // claimed, Main returns without doing anything.
            string appGuid = ((GuidAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(GuidAttribute), false)[0]).Value;
            if (SystemUtility.IsFirstInstance(appGuid))
            {
                InitializeAgent();
                // This call blocks until the agent's exit wait ends, so the mutex stays held for
                // the agent's whole lifetime.
                StartAgentService();
                SystemUtility.ReleaseMutex();
            }
        }

        /// <summary>
        /// Initializes the agent
        /// </summary>
        private static void InitializeAgent()
        {
            logger.Info("Initializing the software diagnostics sub-agent...");
            if (_softwareDiagsAgent == null)
            {
                _softwareDiagsAgent = new SoftwareDiagnosticsSubAgent();
            }
        }

        /// <summary>
        /// Starts the agent and waits until it exits
        /// </summary>
        private static void StartAgentService()
        {
            try
            {
                // The handler must be attached before StartAgent, because StartAgent blocks and
                // any code after it would run only at exit.
                AppDomain.CurrentDomain.ProcessExit += CurrentDomain_ProcessExit;
                _softwareDiagsAgent.StartAgent();
            }
            catch (Exception ex)
            {
                logger.Error("Error occurred while running Software Diagnostics Sub Agent process. " + ex.Message);
            }
        }

        /// <summary>
        /// Raised when agent process is getting exited.
        /// </summary>
        private static void CurrentDomain_ProcessExit(object sender, EventArgs e)
        {
            _softwareDiagsAgent?.DisposeAgent();
            // Clearing the field makes a second run of this handler skip disposal.
            _softwareDiagsAgent = null;
            logger.Error("Software Diagnostics sub agent exited");
        }
    }
}

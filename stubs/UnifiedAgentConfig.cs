// Stand-in for the Torritix client framework's agent config: holds what the sub-agent sets, used by nothing else here.
using System;
using System.Collections.Generic;

namespace Torritix.UnifiedAgent.Common
{
    public class UnifiedAgentConfig
    {
        public UnifiedAgentConfig(Guid uniqueAgentGuid, Guid userProcessMutexGuid)
        {
        }

        public string ProductName { get; set; }

        public string ProductVersion { get; set; }

        public string ServiceName { get; set; }

        public string[] PluginWildcards { get; set; }

        public bool AllowUnelevatedExecution { get; set; }

        public List<Guid> PluginsToPublish { get; set; }

        public string LogPrefixName { get; set; }

        public string[] ValidCertificateHashes { get; set; }
    }
}

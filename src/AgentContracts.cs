namespace Torritix.SupportAssist.Client.AgentContracts
{
    /// <summary>
    /// Lets callers ask whether an agent has started through an interface instead of the agent
    /// class itself.
    /// </summary>
    public interface IAgentWrapper
    {
        bool IsStarted(Torritix.Client.Framework.Agent.Agent agent);
    }

    public class AgentWrapper : IAgentWrapper
    {
        /// <summary>
        /// Tells whether the framework agent has started
        /// </summary>
        public bool IsStarted(Torritix.Client.Framework.Agent.Agent agent)
        {
            // A null agent throws NullReferenceException here.
            return agent.IsStarted;
        }
    }
}

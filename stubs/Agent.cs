// Stand-in for the Torritix client framework agent: no plugins, no certificate checks; each line of
// standard input names an event of the main agent and reaches the handlers registered under it.
using System;
using System.Collections.Generic;
using System.Threading;
using Torritix.Client.Framework.Common;
using Torritix.UnifiedAgent.Common;

namespace Torritix.Client.Framework.Agent
{
    public sealed class Agent : IDisposable
    {
        private readonly Dictionary<string, EventHandler<EventManagerArgs>> _handlers = new();

        private volatile bool _isStarted;

        private volatile bool _isStopped;

        public Agent(UnifiedAgentConfig config)
        {
        }

        /// <summary>
        /// True once the agent thread runs
        /// </summary>
        public bool IsStarted => _isStarted;

        /// <summary>
        /// Starts the agent thread, which reads event names from standard input
        /// </summary>
        public void StartThread()
        {
            new Thread(ReadEvents) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Ends the event loop without waiting for it
        /// </summary>
        public void StopThread()
        {
            _isStopped = true;
        }

        public void RegisterForEvent(string eventName, EventHandler<EventManagerArgs> handler)
        {
            lock (_handlers)
            {
                _handlers[eventName] = _handlers.GetValueOrDefault(eventName) + handler;
            }
        }

        public void Dispose()
        {
            lock (_handlers)
            {
                _handlers.Clear();
            }
        }

        private void ReadEvents()
        {
            _isStarted = true;
            string eventName;
            while (!_isStopped && (eventName = Console.ReadLine()) != null)
            {
                EventHandler<EventManagerArgs> handler;
                lock (_handlers)
                {
                    handler = _handlers.GetValueOrDefault(eventName);
                }
                handler?.Invoke(this, new EventManagerArgs());
            }
        }
    }
}

using System;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.SupportAssist.Client.Utilities
{
    public static class SystemUtility
    {
        /// <summary>
        /// Holds the maximum worker and I/O threads of the thread pool
        /// </summary>
        private const int MaxThreadPoolThreads = 100;

        /// <summary>
        /// Holds the single instance mutex
        /// </summary>
        private static Mutex _instanceMutex;

        /// <summary>
        /// Creates or opens the global mutex for the guid, true when this process created it
        /// </summary>
        public static bool IsFirstInstance(string appGuid)
        {
            // With true, this thread owns the mutex only when it creates it. The Global prefix
            // shares the name across sessions. A second call replaces the earlier handle.
            _instanceMutex = new Mutex(true, @"Global\" + appGuid, out bool createdNew);
            return createdNew;
        }

        /// <summary>
        /// Releases the single instance mutex
        /// </summary>
        public static void ReleaseMutex()
        {
            // Throws if IsFirstInstance was never called, or if the calling thread does not own
            // the mutex, as after a false result.
            _instanceMutex.ReleaseMutex();
        }

        /// <summary>
        /// Caps the threads of the thread pool
        /// </summary>
        public static void SetMaxThreadsInThreadPool()
        {
            // The limits stay unchanged, and false is returned, when 100 is below the processor
            // count or the pool minimum.
            ThreadPool.SetMaxThreads(MaxThreadPoolThreads, MaxThreadPoolThreads);
        }
    }

    public static class TaskUtility
    {
        /// <summary>
        /// Waits for the task, rethrowing its failure only when throwOnError is true
        /// </summary>
        public static void GetAsyncResult(this Task task, bool throwOnError)
        {
            try
            {
                // Blocks the caller and rethrows the task's own exception rather than an
                // AggregateException.
                task.GetAwaiter().GetResult();
            }
            catch (Exception) when (!throwOnError)
            {
            }
        }
    }
}

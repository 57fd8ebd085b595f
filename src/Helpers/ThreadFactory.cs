/*
 * Runs work off the UI thread, each action on a thread of its own. An exception thrown by such an
 * action is handed to the Error event together with its task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SetACL_Studio.Helpers
{
    public class ThreadFactory
    {
        public static readonly ThreadFactory Instance = new ThreadFactory();

        public event Action<Task, Exception> Error;

        private ThreadFactory()
        {
        }

        public Task Start(Action action)
        {
            Task task = Task.Factory.StartNew(action, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            task.ContinueWith(t =>
            {
                var handler = Error;
                if (handler != null)
                    handler(t, t.Exception.InnerException ?? t.Exception);
            }, TaskContinuationOptions.OnlyOnFaulted);
            return task;
        }
    }
}

/*
 * Helpers for waiting on the UI thread without freezing it: waiting for an event while the
 * dispatcher keeps processing its queue, and processing the queue once.
 */
using System.Threading;
using System.Windows.Threading;

namespace SetACL_Studio.Helpers
{
    public static class WPF
    {
        /// <summary>
        /// Waits until the event is set. Called on the dispatcher's thread, it keeps processing
        /// the dispatcher's queue meanwhile, so that the UI stays responsive; on any other thread
        /// it just blocks.
        /// </summary>
        public static void NonUIBlockingWaitForEvent(ManualResetEvent waitEvent, Dispatcher dispatcher)
        {
            if (dispatcher == null || !dispatcher.CheckAccess())
            {
                waitEvent.WaitOne();
                return;
            }

            while (!waitEvent.WaitOne(50))
            {
                DoEvents();
            }
        }

        /// <summary>
        /// Processes all dispatcher operations queued on the current thread down to background
        /// priority.
        /// </summary>
        public static void DoEvents()
        {
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                new DispatcherOperationCallback(f => { ((DispatcherFrame)f).Continue = false; return null; }), frame);
            Dispatcher.PushFrame(frame);
        }
    }
}

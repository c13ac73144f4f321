// Stand-in for Caliburn.Micro 3.x EventAggregatorExtensions: the publish shortcuts the product calls.
namespace Caliburn.Micro
{
    public static class EventAggregatorExtensions
    {
        /// <summary>Delivers the message on the UI thread (inline where no UI thread is set up).</summary>
        public static void PublishOnUIThread(this IEventAggregator eventAggregator, object message)
        {
            eventAggregator.Publish(message, Execute.OnUIThread);
        }

        /// <summary>Delivers the message on the UI thread; the task ends once it is delivered.</summary>
        public static System.Threading.Tasks.Task PublishOnUIThreadAsync(this IEventAggregator eventAggregator, object message)
        {
            var delivered = new System.Threading.Tasks.TaskCompletionSource<bool>();
            Execute.OnUIThread(() =>
            {
                try
                {
                    eventAggregator.Publish(message, action => action());
                    delivered.SetResult(true);
                }
                catch (System.Exception ex)
                {
                    delivered.SetException(ex);
                }
            });
            return delivered.Task;
        }

        /// <summary>Delivers the message on a thread-pool thread.</summary>
        public static void PublishOnBackgroundThread(this IEventAggregator eventAggregator, object message)
        {
            eventAggregator.Publish(message, action => System.Threading.Tasks.Task.Run(action));
        }

        /// <summary>Delivers the message on the publishing thread, before returning.</summary>
        public static void PublishOnCurrentThread(this IEventAggregator eventAggregator, object message)
        {
            eventAggregator.Publish(message, action => action());
        }
    }
}

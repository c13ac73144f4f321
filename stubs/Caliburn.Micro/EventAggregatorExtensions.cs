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
    }
}

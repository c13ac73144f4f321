// Stand-in for ToastNotifications.Lifetime.MaximumNotificationCount: how many toasts show at once.
namespace ToastNotifications.Lifetime
{
    public class MaximumNotificationCount
    {
        private MaximumNotificationCount(int count)
        {
            Count = count;
        }

        public int Count { get; }

        public static MaximumNotificationCount FromCount(int count) => new MaximumNotificationCount(count < 1 ? 1 : count);
    }
}

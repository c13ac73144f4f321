// Stand-in for ToastNotifications.Core.DisplayOptions: how the toast window is shown.
namespace ToastNotifications.Core
{
    public class DisplayOptions
    {
        public bool TopMost { get; set; } = true;

        public double Width { get; set; } = 250;
    }
}

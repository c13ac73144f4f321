// Stand-in for ToastNotifications.Core.MessageOptions: how a toast reacts to the mouse.
namespace ToastNotifications.Core
{
    public class MessageOptions
    {
        /// <summary>The toast stays open while the mouse is over it.</summary>
        public bool FreezeOnMouseEnter { get; set; }

        /// <summary>A frozen toast may close again once the mouse leaves it.</summary>
        public bool UnfreezeOnMouseLeave { get; set; }
    }
}

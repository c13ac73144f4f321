// Stand-in for ToastNotifications.Messages.Core.MessageBase: a toast whose display part the
// derived class creates once.
using ToastNotifications.Core;

namespace ToastNotifications.Messages.Core
{
    public abstract class MessageBase<TDisplayPart> : NotificationBase where TDisplayPart : NotificationDisplayPart
    {
        private TDisplayPart _displayPart;

        protected MessageBase(string message, MessageOptions options) : base(message, options)
        {
        }

        public override NotificationDisplayPart DisplayPart => _displayPart ?? (_displayPart = Configure());

        protected abstract TDisplayPart CreateDisplayPart();

        protected abstract void UpdateDisplayOptions(TDisplayPart displayPart, MessageOptions options);

        private TDisplayPart Configure()
        {
            var displayPart = CreateDisplayPart();
            displayPart.Bind(this);
            UpdateDisplayOptions(displayPart, Options);
            return displayPart;
        }
    }
}

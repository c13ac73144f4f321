// Stand-in for ToastNotifications.Position.Corner: the corner of the parent window toasts stack in.
namespace ToastNotifications.Position
{
    public enum Corner
    {
        TopRight,
        TopLeft,
        BottomRight,
        BottomLeft
    }
}

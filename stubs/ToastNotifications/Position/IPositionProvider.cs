// Stand-in for ToastNotifications.Position.IPositionProvider: where the toast window goes.
using System.Windows;

namespace ToastNotifications.Position
{
    public interface IPositionProvider
    {
        Window ParentWindow { get; }

        /// <summary>The top-left point, in screen units, of a toast window of the given size.</summary>
        Point GetPosition(double actualPopupWidth, double actualPopupHeight);
    }
}

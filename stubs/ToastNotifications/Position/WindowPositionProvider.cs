// Stand-in for ToastNotifications.Position.WindowPositionProvider: places toasts in a corner of the
// parent window, kept off its edges by the offsets.
using System.Windows;

namespace ToastNotifications.Position
{
    public class WindowPositionProvider : IPositionProvider
    {
        private readonly Corner _corner;
        private readonly double _offsetX;
        private readonly double _offsetY;

        public WindowPositionProvider(Window parentWindow, Corner corner, double offsetX, double offsetY)
        {
            ParentWindow = parentWindow;
            _corner = corner;
            _offsetX = offsetX;
            _offsetY = offsetY;
        }

        public Window ParentWindow { get; }

        public Point GetPosition(double actualPopupWidth, double actualPopupHeight)
        {
            double left = ParentWindow.Left, top = ParentWindow.Top;
            double width = ParentWindow.ActualWidth, height = ParentWindow.ActualHeight;
            switch (_corner)
            {
                case Corner.TopLeft:
                    return new Point(left + _offsetX, top + _offsetY);
                case Corner.BottomRight:
                    return new Point(left + width - _offsetX - actualPopupWidth, top + height - _offsetY - actualPopupHeight);
                case Corner.BottomLeft:
                    return new Point(left + _offsetX, top + height - _offsetY - actualPopupHeight);
                default:
                    return new Point(left + width - _offsetX - actualPopupWidth, top + _offsetY);
            }
        }
    }
}

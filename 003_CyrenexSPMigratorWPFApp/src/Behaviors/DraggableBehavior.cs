/*
 * Lets the user drag a Grid with the left mouse button by moving it through a single
 * TranslateTransform held by the behavior. Mouse-down records the pointer position in window
 * coordinates and captures the mouse. Each mouse-move adds the distance travelled since that
 * position to the transform and then makes the current position the new start; mouse-up releases
 * the capture. When the grid's parent is a UIElement, each axis is kept inside that parent.
 * Otherwise the pointer must stay within margins of the main window, and leaving them snaps the
 * grid back and ends the drag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;

namespace Cyrenex.SPMigrator.WPF.App.Behaviors
{
    public class DraggableBehavior : Behavior<Grid>
    {
        private bool _isInDrag = false;
        /// <summary>
        /// Pointer position in window coordinates at the last applied move; each move is added as a
        /// delta from it.
        /// </summary>
        private Point _startMousePosition;
        /// <summary>
        /// Accumulated offset from the grid's layout position; replaced by a fresh zero transform
        /// when a drag without a UIElement parent leaves the window margins.
        /// </summary>
        private TranslateTransform _transform = new TranslateTransform();
        private Point _currentPositionInWindow;

        protected override void OnAttached()
        {
            this.AssociatedObject.MouseLeftButtonDown += (sender, e) =>
            {
                // Marking the mouse events handled stops them from bubbling to the grid's
                // ancestors.
                e.Handled = true;
                _startMousePosition = e.GetPosition(null);
                this.AssociatedObject.CaptureMouse();
                // A press at exactly X 0 or Y 0 in the window starts no drag, though the mouse is
                // still captured.
                if (_startMousePosition.X != 0.0 && _startMousePosition.Y != 0.0)
                    _isInDrag = true;
            };

            this.AssociatedObject.MouseLeftButtonUp += (sender, e) =>
            {
                e.Handled = true;
                if (_isInDrag)
                {
                    this.AssociatedObject.ReleaseMouseCapture();
                    _isInDrag = false;
                }
            };

            this.AssociatedObject.MouseMove += (sender, e) =>
            {
                e.Handled = true;
                if (_isInDrag && e.LeftButton == MouseButtonState.Pressed)
                {
                    var composer = sender as Grid;
                    _currentPositionInWindow = e.GetPosition(null);
                    if (composer != null && composer.Parent is UIElement grid)
                    {
                        // The position a centred grid would have inside its parent, so the checks
                        // below treat the transform as an offset from the centre. Example: a
                        // parent 800 wide and a grid 400 wide give containerX 200; a transform X
                        // of 0 and a 30 pixel move give gridXPos 230, which lies inside 5 to 775,
                        // so the move applies.
                        double containerX = (grid.RenderSize.Width / 2) - (composer.RenderSize.Width / 2);
                        double containerY = (grid.RenderSize.Height / 2) - (composer.RenderSize.Height / 2);
                        double gridXPos = _transform.X + _currentPositionInWindow.X - _startMousePosition.X + (containerX);
                        double gridYPos = _transform.Y + _currentPositionInWindow.Y - _startMousePosition.Y + (containerY);
                        // Each axis is tested and applied separately, so the grid can slide along
                        // one edge while movement on the other axis is blocked.
                        bool isXConstraint = gridXPos >= 5 && gridXPos <= (grid.RenderSize.Width - 25);
                        bool isYConstraint = gridYPos >= 5 && gridYPos <= (grid.RenderSize.Height - 25);
                        if (isXConstraint)
                            _transform.X += _currentPositionInWindow.X - _startMousePosition.X;
                        if (isYConstraint)
                            _transform.Y += _currentPositionInWindow.Y - _startMousePosition.Y;
                        // The start point advances only when some axis moved; if both are blocked
                        // it stays put, and the delta keeps growing until a move fits.
                        if (isXConstraint || isYConstraint)
                            _startMousePosition = _currentPositionInWindow;
                        this.AssociatedObject.RenderTransform = _transform;
                    }
                    else
                    {
                        // True while the pointer is more than 120 from the left and 40 from the
                        // top, and more than 10 inside the right edge and 25 inside the bottom
                        // edge of the main window; with no main window it is false.
                        bool isOutRangeOfWindow = Application.Current.MainWindow != null && (_currentPositionInWindow.X < (Application.Current.MainWindow.RenderSize.Width - 10) && _currentPositionInWindow.Y < (Application.Current.MainWindow.RenderSize.Height - 25) && _currentPositionInWindow.X > 120 && _currentPositionInWindow.Y > 40);

                        if (isOutRangeOfWindow)
                        {
                            _transform.X += _currentPositionInWindow.X - _startMousePosition.X;
                            _transform.Y += _currentPositionInWindow.Y - _startMousePosition.Y;
                            this.AssociatedObject.RenderTransform = _transform;
                            _startMousePosition = _currentPositionInWindow;
                        }
                        else
                        {
                            // Leaving those margins drops the offset, which returns the grid to
                            // its layout position, and ends the drag.
                            _transform = new TranslateTransform();
                            this.AssociatedObject.RenderTransform = _transform;
                            this.AssociatedObject.ReleaseMouseCapture();
                            _isInDrag = false;
                        }
                    }
                }
            };
        }
    }
}

// Stand-in for GongSolutions.Wpf.DragDrop.DropTargetHighlightAdorner: outlines the item (or list) a drop would land on.
using System.Windows;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    public class DropTargetHighlightAdorner : DropTargetAdorner
    {
        public DropTargetHighlightAdorner(UIElement adornedElement, DropInfo dropInfo)
            : base(adornedElement, dropInfo)
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var rect = new Rect(AdornedElement.RenderSize);
            drawingContext.DrawRoundedRectangle(null, Pen, rect, 2, 2);
        }
    }
}

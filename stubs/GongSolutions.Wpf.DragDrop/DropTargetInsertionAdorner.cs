// Stand-in for GongSolutions.Wpf.DragDrop.DropTargetInsertionAdorner: a line across the list where a dropped item would be inserted.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    public class DropTargetInsertionAdorner : DropTargetAdorner
    {
        public DropTargetInsertionAdorner(UIElement adornedElement, DropInfo dropInfo)
            : base(adornedElement, dropInfo)
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (!(AdornedElement is ItemsControl itemsControl) || itemsControl.Items.Count == 0) return;
            var index = DropInfo.InsertIndex;
            var after = index >= itemsControl.Items.Count;
            var container = itemsControl.ItemContainerGenerator.ContainerFromIndex(after ? itemsControl.Items.Count - 1 : index) as FrameworkElement;
            if (container == null) return;
            var topLeft = container.TranslatePoint(new Point(), itemsControl);
            var y = after ? topLeft.Y + container.ActualHeight : topLeft.Y;
            // Always a plain horizontal line without end triangles; the library also draws
            // vertical ones for horizontally laid-out lists.
            drawingContext.DrawLine(Pen, new Point(topLeft.X, y), new Point(topLeft.X + container.ActualWidth, y));
        }
    }
}

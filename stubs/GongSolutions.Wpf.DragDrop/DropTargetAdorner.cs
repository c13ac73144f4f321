// Stand-in for GongSolutions.Wpf.DragDrop.DropTargetAdorner: the base of the marks drawn on a drop target during a drag.
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    public abstract class DropTargetAdorner : Adorner
    {
        protected DropTargetAdorner(UIElement adornedElement, DropInfo dropInfo)
            : base(adornedElement)
        {
            DropInfo = dropInfo;
            IsHitTestVisible = false;
            AllowDrop = false;
            SnapsToDevicePixels = true;
        }

        public DropInfo DropInfo { get; set; }

        protected static Pen Pen { get; } = CreatePen();

        private static Pen CreatePen()
        {
            var pen = new Pen(Brushes.Gray, 2);
            pen.Freeze();
            return pen;
        }
    }
}

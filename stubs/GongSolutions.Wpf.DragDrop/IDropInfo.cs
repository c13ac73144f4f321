// Stand-in for GongSolutions.Wpf.DragDrop.IDropInfo: what a drop target learns about a drag over it.
using System;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDropInfo
    {
        /// <summary>The dragged data: the dragged item (or items) of a drag source, else the raw IDataObject.</summary>
        object Data { get; }

        /// <summary>The item under the pointer in the target list; null outside any item.</summary>
        object TargetItem { get; }

        /// <summary>Where in the target list a dropped item would go.</summary>
        int InsertIndex { get; }

        /// <summary>The adorner type to draw on the target (see <see cref="DropTargetAdorners"/>); none when null.</summary>
        Type DropTargetAdorner { get; set; }

        /// <summary>The effects the handler allows; None refuses the drop.</summary>
        DragDropEffects Effects { get; set; }
    }
}

// Stand-in for GongSolutions.Wpf.DragDrop.DropTargetAdorners: the adorner types a handler picks in DragOver.
using System;

namespace GongSolutions.Wpf.DragDrop
{
    public static class DropTargetAdorners
    {
        /// <summary>Outlines the item (or list) under the pointer.</summary>
        public static Type Highlight => typeof(DropTargetHighlightAdorner);

        /// <summary>Draws a line where the item would be inserted.</summary>
        public static Type Insert => typeof(DropTargetInsertionAdorner);
    }
}

// Stand-in for GongSolutions.Wpf.DragDrop.DropInfo: works out, from a drag event over a target, the data,
// the item under the pointer (in a tree, the node at any depth) and the insert position.
using System;
using System.Windows;
using System.Windows.Controls;
using GongSolutions.Wpf.DragDrop.Utilities;

namespace GongSolutions.Wpf.DragDrop
{
    public class DropInfo : IDropInfo
    {
        public DropInfo(object sender, DragEventArgs e)
        {
            VisualTarget = sender as UIElement;
            Data = e.Data.GetDataPresent(DragDrop.DataFormat.Name) ? e.Data.GetData(DragDrop.DataFormat.Name) : e.Data;
            InsertIndex = 0;

            if (sender is ItemsControl itemsControl)
            {
                TargetCollection = itemsControl.ItemsSource ?? itemsControl.Items;
                var container = itemsControl.ContainerFromElement(e.OriginalSource as DependencyObject) as FrameworkElement;
                if (container != null)
                {
                    VisualTargetItem = container;
                    TargetItem = itemsControl.ItemContainerGenerator.ItemFromContainer(container);
                    InsertIndex = itemsControl.ItemContainerGenerator.IndexFromContainer(container);
                    // Over the lower half of an item the drop goes after it.
                    var position = e.GetPosition(container);
                    if (InsertIndex >= 0 && position.Y > container.ActualHeight / 2)
                        InsertIndex++;
                    if (InsertIndex < 0) InsertIndex = itemsControl.Items.Count;
                }
                else
                {
                    // Below the last item (or in an empty list): the drop appends.
                    InsertIndex = itemsControl.Items.Count;
                }
            }
            else
            {
                TargetItem = (sender as FrameworkElement)?.DataContext;
            }

            // In a tree the target is the node under the pointer, at any depth.
            if (sender is TreeView)
            {
                var node = (e.OriginalSource as DependencyObject)?.GetVisualAncestor<TreeViewItem>();
                VisualTargetItem = node;
                TargetItem = node?.DataContext;
            }
        }

        public object Data { get; }

        public object TargetItem { get; }

        public int InsertIndex { get; }

        public Type DropTargetAdorner { get; set; }

        public DragDropEffects Effects { get; set; } = DragDropEffects.None;

        /// <summary>The element the drop target properties are set on.</summary>
        public UIElement VisualTarget { get; }

        /// <summary>The item container under the pointer, when the target is a list.</summary>
        public FrameworkElement VisualTargetItem { get; }

        /// <summary>The target list's items.</summary>
        public System.Collections.IEnumerable TargetCollection { get; }

        /// <summary>The element an adorner of the chosen type is drawn on.</summary>
        internal UIElement AdornedElement =>
            DropTargetAdorner == typeof(DropTargetHighlightAdorner) && VisualTargetItem != null ? VisualTargetItem : VisualTarget;


    }
}

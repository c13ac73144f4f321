// Stand-in for GongSolutions.Wpf.DragDrop.DragDrop: the attached properties that make an element a drag source
// (IsDragSource, DragHandler) or a drop target (IsDropTarget, DropHandler), and the mouse/drag event handling behind them.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using GongSolutions.Wpf.DragDrop.Utilities;

namespace GongSolutions.Wpf.DragDrop
{
    public static class DragDrop
    {
        /// <summary>The data format dragged items travel in.</summary>
        public static DataFormat DataFormat { get; } = DataFormats.GetDataFormat("GongSolutions.Wpf.DragDrop");

        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, OnIsDragSourceChanged));

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, OnIsDropTargetChanged));

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop));

        public static readonly DependencyProperty DragHandlerProperty = DependencyProperty.RegisterAttached(
            "DragHandler", typeof(IDragSource), typeof(DragDrop));

        public static bool GetIsDragSource(UIElement target) => (bool)target.GetValue(IsDragSourceProperty);

        public static void SetIsDragSource(UIElement target, bool value) => target.SetValue(IsDragSourceProperty, value);

        public static bool GetIsDropTarget(UIElement target) => (bool)target.GetValue(IsDropTargetProperty);

        public static void SetIsDropTarget(UIElement target, bool value) => target.SetValue(IsDropTargetProperty, value);

        public static IDropTarget GetDropHandler(UIElement target) => (IDropTarget)target.GetValue(DropHandlerProperty);

        public static void SetDropHandler(UIElement target, IDropTarget value) => target.SetValue(DropHandlerProperty, value);

        public static IDragSource GetDragHandler(UIElement target) => (IDragSource)target.GetValue(DragHandlerProperty);

        public static void SetDragHandler(UIElement target, IDragSource value) => target.SetValue(DragHandlerProperty, value);

        // The pending drag: where the button went down and what lies under it.
        private static Point dragStartPosition;
        private static DragInfo dragData;
        private static IDragSource dragSourceHandler;
        private static DropTargetAdorner dropTargetAdorner;

        private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is UIElement element)) return;
            element.PreviewMouseLeftButtonDown -= DragSourceOnMouseLeftButtonDown;
            element.PreviewMouseMove -= DragSourceOnMouseMove;
            element.PreviewMouseLeftButtonUp -= DragSourceOnMouseLeftButtonUp;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += DragSourceOnMouseLeftButtonDown;
                element.PreviewMouseMove += DragSourceOnMouseMove;
                element.PreviewMouseLeftButtonUp += DragSourceOnMouseLeftButtonUp;
            }
        }

        private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is UIElement element)) return;
            element.PreviewDragEnter -= DropTargetOnDragOver;
            element.PreviewDragOver -= DropTargetOnDragOver;
            element.PreviewDragLeave -= DropTargetOnDragLeave;
            element.PreviewDrop -= DropTargetOnDrop;
            element.AllowDrop = (bool)e.NewValue;
            if ((bool)e.NewValue)
            {
                element.PreviewDragEnter += DropTargetOnDragOver;
                element.PreviewDragOver += DropTargetOnDragOver;
                element.PreviewDragLeave += DropTargetOnDragLeave;
                element.PreviewDrop += DropTargetOnDrop;
            }
        }

        private static void DragSourceOnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            dragData = null;
            var origin = e.OriginalSource as DependencyObject;
            // A press on a scroll bar or a text box starts no drag.
            if (origin == null || origin.GetVisualAncestor<ScrollBar>() != null || origin.GetVisualAncestor<TextBoxBase>() != null)
                return;
            dragStartPosition = e.GetPosition((IInputElement)sender);
            dragData = GetDragData(sender, origin);
        }

        /// <summary>
        /// The item under the pointer (in a tree, the node at any depth); in a list with several items selected,
        /// including that one, all of them. Outside a list, the element's DataContext.
        /// </summary>
        private static DragInfo GetDragData(object sender, DependencyObject origin)
        {
            // In a tree the item is the node under the pointer, at any depth.
            if (sender is TreeView)
            {
                var node = origin.GetVisualAncestor<TreeViewItem>();
                return node == null ? null : new DragInfo(node.DataContext, new[] { node.DataContext });
            }
            if (sender is ItemsControl itemsControl)
            {
                var container = itemsControl.ContainerFromElement(origin);
                if (container == null) return null;
                var item = itemsControl.ItemContainerGenerator.ItemFromContainer(container);
                if (itemsControl is ListBox listBox && listBox.SelectedItems.Count > 1 && listBox.SelectedItems.Contains(item))
                    return new DragInfo(item, listBox.SelectedItems.Cast<object>().ToList());
                if (itemsControl is MultiSelector selector && selector.SelectedItems.Count > 1 && selector.SelectedItems.Contains(item))
                    return new DragInfo(item, selector.SelectedItems.Cast<object>().ToList());
                return new DragInfo(item, new[] { item });
            }
            var context = (sender as FrameworkElement)?.DataContext;
            return context == null ? null : new DragInfo(context, new[] { context });
        }

        private static void DragSourceOnMouseMove(object sender, MouseEventArgs e)
        {
            if (dragData == null || e.LeftButton != MouseButtonState.Pressed) return;
            var position = e.GetPosition((IInputElement)sender);
            if (Math.Abs(position.X - dragStartPosition.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(position.Y - dragStartPosition.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            var dragInfo = dragData;
            dragData = null;
            // The source's handler learns the drag starts (and may change what it carries) and how it
            // ended: Dropped from the target that took it, else DragCancelled.
            var handler = GetDragHandler((UIElement)sender);
            // CanStartDrag is never asked here; the library asks the handler first and starts no
            // drag when it answers false.
            handler?.StartDrag(dragInfo);
            dragSourceHandler = handler;
            try
            {
                // Copy, Move and Link are always offered, and a drag runs whenever Data is set;
                // the library offers the Effects that StartDrag set and starts nothing when they
                // are None.
                if (dragInfo.Data != null)
                    System.Windows.DragDrop.DoDragDrop((DependencyObject)sender, new DataObject(DataFormat.Name, dragInfo.Data),
                        DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link);
            }
            finally
            {
                // Still set: no target took the drop.
                if (dragSourceHandler != null)
                    handler.DragCancelled();
                dragSourceHandler = null;
            }
        }

        private static void DragSourceOnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            dragData = null;
        }

        private static void DropTargetOnDragOver(object sender, DragEventArgs e)
        {
            var dropInfo = new DropInfo(sender, e);
            // With no DropHandler set, nothing allows the drop, so Effects stays None and the
            // target refuses it; the library instead falls back to its default handler, which
            // copies or moves items between collections.
            GetDropHandler((UIElement)sender)?.DragOver(dropInfo);
            ShowAdorner(dropInfo);
            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }

        private static void DropTargetOnDragLeave(object sender, DragEventArgs e)
        {
            RemoveAdorner();
            e.Handled = true;
        }

        private static void DropTargetOnDrop(object sender, DragEventArgs e)
        {
            var dropInfo = new DropInfo(sender, e);
            var handler = GetDropHandler((UIElement)sender);
            handler?.DragOver(dropInfo);
            RemoveAdorner();
            if (dropInfo.Effects != DragDropEffects.None)
            {
                handler.Drop(dropInfo);
                var source = dragSourceHandler;
                dragSourceHandler = null;
                source?.Dropped(dropInfo);
            }
            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }

        /// <summary>Draws the adorner type the handler chose on the target, replacing the previous one.</summary>
        private static void ShowAdorner(DropInfo dropInfo)
        {
            var adornerType = dropInfo.Effects == DragDropEffects.None ? null : dropInfo.DropTargetAdorner;
            var adornedElement = dropInfo.AdornedElement;
            if (dropTargetAdorner != null && dropTargetAdorner.GetType() == adornerType && dropTargetAdorner.AdornedElement == adornedElement)
            {
                dropTargetAdorner.DropInfo = dropInfo;
                dropTargetAdorner.InvalidateVisual();
                return;
            }
            RemoveAdorner();
            if (adornerType == null || adornedElement == null) return;
            var layer = AdornerLayer.GetAdornerLayer(adornedElement);
            if (layer == null) return;
            dropTargetAdorner = (DropTargetAdorner)Activator.CreateInstance(adornerType, adornedElement, dropInfo);
            layer.Add(dropTargetAdorner);
        }

        private static void RemoveAdorner()
        {
            if (dropTargetAdorner == null) return;
            AdornerLayer.GetAdornerLayer(dropTargetAdorner.AdornedElement)?.Remove(dropTargetAdorner);
            dropTargetAdorner = null;
        }
    }
}

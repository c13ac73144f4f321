// Stand-in for GongSolutions.Wpf.DragDrop.DragDrop: the attached properties that make an element a drag source
// (IsDragSource) or a drop target (IsDropTarget, DropHandler), and the mouse/drag event handling behind them.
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

        /// <summary>Drops onto a target with no DropHandler go here.</summary>
        public static IDropTarget DefaultDropHandler { get; } = new DefaultDropHandler();

        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, OnIsDragSourceChanged));

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, OnIsDropTargetChanged));

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop));

        public static bool GetIsDragSource(UIElement target) => (bool)target.GetValue(IsDragSourceProperty);

        public static void SetIsDragSource(UIElement target, bool value) => target.SetValue(IsDragSourceProperty, value);

        public static bool GetIsDropTarget(UIElement target) => (bool)target.GetValue(IsDropTargetProperty);

        public static void SetIsDropTarget(UIElement target, bool value) => target.SetValue(IsDropTargetProperty, value);

        public static IDropTarget GetDropHandler(UIElement target) => (IDropTarget)target.GetValue(DropHandlerProperty);

        public static void SetDropHandler(UIElement target, IDropTarget value) => target.SetValue(DropHandlerProperty, value);

        // The pending drag: where the button went down and what lies under it.
        private static Point dragStartPosition;
        private static object dragData;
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
        /// The item under the pointer; in a list with several items selected, including that one, all of them.
        /// Outside a list, the element's DataContext.
        /// </summary>
        private static object GetDragData(object sender, DependencyObject origin)
        {
            if (sender is ItemsControl itemsControl)
            {
                var container = itemsControl.ContainerFromElement(origin);
                if (container == null) return null;
                var item = itemsControl.ItemContainerGenerator.ItemFromContainer(container);
                if (itemsControl is ListBox listBox && listBox.SelectedItems.Count > 1 && listBox.SelectedItems.Contains(item))
                    return listBox.SelectedItems.Cast<object>().ToList();
                if (itemsControl is MultiSelector selector && selector.SelectedItems.Count > 1 && selector.SelectedItems.Contains(item))
                    return selector.SelectedItems.Cast<object>().ToList();
                return item;
            }
            return (sender as FrameworkElement)?.DataContext;
        }

        private static void DragSourceOnMouseMove(object sender, MouseEventArgs e)
        {
            if (dragData == null || e.LeftButton != MouseButtonState.Pressed) return;
            var position = e.GetPosition((IInputElement)sender);
            if (Math.Abs(position.X - dragStartPosition.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(position.Y - dragStartPosition.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            var data = new DataObject(DataFormat.Name, dragData);
            dragData = null;
            System.Windows.DragDrop.DoDragDrop((DependencyObject)sender, data, DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link);
        }

        private static void DragSourceOnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            dragData = null;
        }

        private static IDropTarget HandlerOf(object sender) => GetDropHandler((UIElement)sender) ?? DefaultDropHandler;

        private static void DropTargetOnDragOver(object sender, DragEventArgs e)
        {
            var dropInfo = new DropInfo(sender, e);
            HandlerOf(sender).DragOver(dropInfo);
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
            var handler = HandlerOf(sender);
            handler.DragOver(dropInfo);
            RemoveAdorner();
            if (dropInfo.Effects != DragDropEffects.None)
                handler.Drop(dropInfo);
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

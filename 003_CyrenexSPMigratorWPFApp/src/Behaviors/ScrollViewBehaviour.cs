/*
 * Keeps a ScrollViewer pinned to its bottom while AutoScroll is true. Switching it on scrolls to
 * the end at once and hooks ScrollChanged, so every later scroll change, whether from new content
 * or from the user, scrolls back to the end; switching it off unhooks the handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Behaviors
{
	public static class ScrollViewBehaviour 
	{
		public static readonly DependencyProperty AutoScrollProperty =
			DependencyProperty.RegisterAttached("AutoScroll", typeof(bool), typeof(ScrollViewBehaviour), new PropertyMetadata(false, AutoScrollPropertyChanged));

		/// <summary>
		/// The callback runs only on a change, so setting true repeatedly subscribes once.
		/// </summary>
		public static void AutoScrollPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			var scrollViewer = obj as ScrollViewer;
			if (scrollViewer == null) return;
			if ((bool)args.NewValue == true)
			{
				scrollViewer.ScrollChanged += ScrollViewer_ScrollChanged;
				scrollViewer.ScrollToEnd();
			}
			else
			{
				scrollViewer.ScrollChanged -= ScrollViewer_ScrollChanged;
			}
		}

		private static void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			try
			{
				var scrollViewer = sender as ScrollViewer;
				scrollViewer?.ScrollToEnd();
			}
			catch (Exception exc)
			{
			}
		}

		public static bool GetAutoScroll(DependencyObject obj)
		{
			return (bool)obj.GetValue(AutoScrollProperty);
		}

		public static void SetAutoScroll(DependencyObject obj, bool value)
		{
			obj.SetValue(AutoScrollProperty, value);
		}
	}
}

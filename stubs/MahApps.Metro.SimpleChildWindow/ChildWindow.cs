// Stand-in for MahApps.Metro.SimpleChildWindow's ChildWindow: a window-like control shown inside a
// panel of its owner window (over the content, optionally modal), closed by its close button or Close().
// Its look (title bar, close button PART_CloseButton) is in Themes/Generic.xaml.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MahApps.Metro.SimpleChildWindow
{
    public class ChildWindow : ContentControl
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(object), typeof(ChildWindow), new PropertyMetadata(null));

        public static readonly DependencyProperty ShowCloseButtonProperty =
            DependencyProperty.Register(nameof(ShowCloseButton), typeof(bool), typeof(ChildWindow), new PropertyMetadata(false));

        public static readonly DependencyProperty IsModalProperty =
            DependencyProperty.Register(nameof(IsModal), typeof(bool), typeof(ChildWindow), new PropertyMetadata(true));

        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(ChildWindow), new PropertyMetadata(false));

        static ChildWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ChildWindow), new FrameworkPropertyMetadata(typeof(ChildWindow)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("PART_CloseButton") is System.Windows.Controls.Primitives.ButtonBase closeButton)
                closeButton.Click += (s, e) => OnCloseButtonClicked();
        }

        /// <summary>The title shown in the window's title bar.</summary>
        public object Title
        {
            get => GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        /// <summary>Whether the title bar offers a close button.</summary>
        public bool ShowCloseButton
        {
            get => (bool)GetValue(ShowCloseButtonProperty);
            set => SetValue(ShowCloseButtonProperty, value);
        }

        /// <summary>Whether the window blocks the content it is shown over.</summary>
        public bool IsModal
        {
            get => (bool)GetValue(IsModalProperty);
            set => SetValue(IsModalProperty, value);
        }

        /// <summary>True while the window is shown in its container.</summary>
        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        /// <summary>Raised once the window has left its container.</summary>
        public event EventHandler ClosingFinished;

        /// <summary>
        /// Closes the window: it leaves the panel it was shown in and ClosingFinished is raised.
        /// Closing a window that is not open does nothing.
        /// </summary>
        public bool Close()
        {
            if (!IsOpen)
                return false;
            IsOpen = false;
            if (Parent is Panel panel)
                panel.Children.Remove(this);
            else if (VisualTreeHelper.GetParent(this) is Panel visualPanel)
                visualPanel.Children.Remove(this);
            ClosingFinished?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>The close button of the title bar: closes the window.</summary>
        protected void OnCloseButtonClicked()
        {
            Close();
        }
    }
}

// Stand-in for Xceed.Wpf.Toolkit.BusyIndicator: a content control that lays a busy message over
// its content and keeps the content from input while IsBusy is true. Its look (a Grid holding the content and
// the overlay) is in Themes/Generic.xaml.
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    public class BusyIndicator : ContentControl
    {
        static BusyIndicator()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BusyIndicator), new FrameworkPropertyMetadata(typeof(BusyIndicator)));
        }

        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register(
            nameof(IsBusy), typeof(bool), typeof(BusyIndicator), new PropertyMetadata(false, OnIsBusyChanged));

        public static readonly DependencyProperty BusyContentProperty = DependencyProperty.Register(
            nameof(BusyContent), typeof(object), typeof(BusyIndicator), new PropertyMetadata("Please wait..."));

        /// <summary>Style of the rectangle laid over the content while busy.</summary>
        public static readonly DependencyProperty OverlayStyleProperty = DependencyProperty.Register(
            nameof(OverlayStyle), typeof(Style), typeof(BusyIndicator), new PropertyMetadata(null));

        public Style OverlayStyle
        {
            get { return (Style)GetValue(OverlayStyleProperty); }
            set { SetValue(OverlayStyleProperty, value); }
        }

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        public object BusyContent
        {
            get { return GetValue(BusyContentProperty); }
            set { SetValue(BusyContentProperty, value); }
        }

        private static void OnIsBusyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var indicator = (BusyIndicator)d;
            if (indicator.Content is UIElement content)
                content.IsEnabled = !(bool)e.NewValue;
        }
    }
}

/*
 * Lets a WPF WebBrowser's page be set through an attached string property, so the address can be
 * data-bound. On each value change for a WebBrowser, only absolute http or https addresses are
 * loaded and anything else clears the page. The browser's authentication cache is cleared when it
 * unloads.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Infrastructure
{
    public static class WebBrowserHelper
    {
        public static readonly DependencyProperty BindableSourceProperty =
            DependencyProperty.RegisterAttached("BindableSource", typeof(string), typeof(WebBrowserHelper), new UIPropertyMetadata(null, BindableSourcePropertyChanged));

        public static string GetBindableSource(DependencyObject obj)
        {
            return (string)obj.GetValue(BindableSourceProperty);
        }

        public static void SetBindableSource(DependencyObject obj, string value)
        {
            obj.SetValue(BindableSourceProperty, value);
        }

        public static void BindableSourcePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            WebBrowser webBrowser = o as WebBrowser;
            if (webBrowser != null)
            {
                webBrowser.Unloaded += browser_Unloaded;
                string uri = e.NewValue as string;
                if (!string.IsNullOrEmpty(uri) && Uri.TryCreate(uri, UriKind.Absolute, out Uri result) && (result.Scheme == Uri.UriSchemeHttps || result.Scheme == Uri.UriSchemeHttp))
                {
                    webBrowser.Source = new Uri(uri);
                }
                else
                {
                    webBrowser.Source = null;
                }
            }
        }

        private static void browser_Unloaded(object sender, RoutedEventArgs e)
        {
            WebBrowser webBrowser = sender as WebBrowser;
            if (webBrowser != null)
            {
                // Document is a COM object, so dynamic lets execCommand be resolved at run time;
                // it can be null if no page was loaded.
                dynamic activeX = webBrowser.Document;
                if (activeX != null)
                {
                    activeX.execCommand("ClearAuthenticationCache", true);
                }
            }
        }
    }
}

// Stand-in for the XAML namespace MahApps.Metro.SimpleChildWindow maps its controls to.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/simplechildwindow", "MahApps.Metro.SimpleChildWindow")]

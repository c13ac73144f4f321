// Stand-in for the XAML namespace MahApps.Metro maps: xmlns:controls="http://metro.mahapps.com/winfx/xaml/controls".
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]
[assembly: XmlnsPrefix("http://metro.mahapps.com/winfx/xaml/controls", "controls")]

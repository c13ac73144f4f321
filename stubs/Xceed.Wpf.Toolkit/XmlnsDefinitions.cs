// Stand-in for the XAML namespace Xceed.Wpf.Toolkit maps: xmlns:xctk="http://schemas.xceed.com/wpf/xaml/toolkit".
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
[assembly: XmlnsPrefix("http://schemas.xceed.com/wpf/xaml/toolkit", "xctk")]

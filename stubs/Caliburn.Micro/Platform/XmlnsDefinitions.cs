// Stand-in for the XAML namespace Caliburn.Micro 3.x maps: xmlns:cal="http://www.caliburnproject.org".
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.caliburnproject.org", "Caliburn.Micro")]
[assembly: XmlnsDefinition("http://www.caliburnproject.org", "Caliburn.Micro.Xaml")]
[assembly: XmlnsPrefix("http://www.caliburnproject.org", "cal")]

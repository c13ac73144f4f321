// Stand-in for the XAML namespace GongSolutions.Wpf.DragDrop maps: xmlns:dd="urn:gong-wpf-dragdrop".
using System.Windows.Markup;

[assembly: XmlnsDefinition("urn:gong-wpf-dragdrop", "GongSolutions.Wpf.DragDrop")]
[assembly: XmlnsPrefix("urn:gong-wpf-dragdrop", "dd")]

// Stand-in for Xceed.Wpf.Toolkit's theme: the BusyIndicator's default look is in Themes/Generic.xaml.
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

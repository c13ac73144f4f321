// Stand-in for MahApps.Metro.SimpleChildWindow's theme: the ChildWindow's default look is in Themes/Generic.xaml.
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

/*
 * Tells WPF where the default styles of this assembly's controls are: in Themes/Generic.xaml of
 * this assembly, with no theme-specific dictionaries.
 */
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

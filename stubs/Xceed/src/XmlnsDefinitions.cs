// The namespaces that XAML reaches through the Xceed WPF Toolkit's schema URI.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

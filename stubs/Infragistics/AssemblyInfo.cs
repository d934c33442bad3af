// Stand-in for the Infragistics WPF controls (not served by any registry here): assembly attributes from
// the Infragistics project's AssemblyRef, and the XAML namespaces that RunbookStudio's XAML maps.
using System.Reflection;
using System.Windows.Markup;
using Infragistics;

[assembly: AssemblyTitle(AssemblyRef.AssemblyName)]
[assembly: AssemblyProduct(AssemblyRef.AssemblyProduct)]
[assembly: AssemblyDescription(AssemblyRef.AssemblyDescriptionBase)]

[assembly: XmlnsDefinition("http://schemas.infragistics.com/xaml", "Infragistics")]
[assembly: XmlnsDefinition("http://schemas.infragistics.com/xaml", "Infragistics.Controls.Menus")]
[assembly: XmlnsDefinition("http://schemas.infragistics.com/xaml", "Infragistics.Controls.Editors")]
[assembly: XmlnsDefinition("http://schemas.infragistics.com/xaml", "Infragistics.Controls.Charts")]
[assembly: XmlnsDefinition("http://schemas.infragistics.com/xaml", "Infragistics.DragDrop")]
[assembly: XmlnsDefinition("http://infragistics.com/DataPresenter", "Infragistics.Windows.DataPresenter")]
[assembly: XmlnsDefinition("http://infragistics.com/Ribbon", "Infragistics.Windows.Ribbon")]
[assembly: XmlnsDefinition("http://infragistics.com/Windows", "Infragistics.Windows.Controls")]
[assembly: XmlnsDefinition("http://infragistics.com/OutlookBar", "Infragistics.Windows.OutlookBar")]
[assembly: XmlnsDefinition("http://infragistics.com/Editors", "Infragistics.Windows.Editors")]
[assembly: XmlnsDefinition("http://infragistics.com/DockManager", "Infragistics.Windows.DockManager")]
[assembly: XmlnsDefinition("http://infragistics.com/Menus", "Infragistics.Controls.Menus")]

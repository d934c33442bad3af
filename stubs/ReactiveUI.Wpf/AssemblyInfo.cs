// Stand-in for ReactiveUI.Wpf (not served by any registry here): the XAML namespace http://reactiveui.net,
// mapped to namespace ReactiveUI as RunbookStudio's XAML uses it (and clr-namespace:ReactiveUI;assembly=ReactiveUI.Wpf).
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://reactiveui.net", "ReactiveUI")]
[assembly: XmlnsPrefix("http://reactiveui.net", "rxui")]

/*
 * Holds internal string constants for an assembly's name, product and base description text.
 */
using System.Reflection;

namespace Infragistics
{
	internal class AssemblyRef
	{
		internal const string AssemblyName = "Infragistics.DragDrop.v21.2";
		internal const string AssemblyProduct = "Infragistics Ultimate";
		internal const string AssemblyDescriptionBase = "DragDrop Library for WPF";
    }
}

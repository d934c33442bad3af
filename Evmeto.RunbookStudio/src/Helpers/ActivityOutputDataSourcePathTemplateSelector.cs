/*
 * Chooses the view for an activity output path view model by building a DataTemplate from XAML
 * text at runtime. Each of the three recognised view model types is paired with its own view, and
 * any other item gets null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using Evmeto.RunbookStudio.Views.Runbook;

namespace Evmeto.RunbookStudio.Helpers
{
    public class ActivityOutputDataSourcePathTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is InvocationActivityOutputViewModel)
            {
                return CreateTemplate(typeof(InvocationActivityOutputViewModel), typeof(CommandActivityOutputView));
            }

            if (item is SmartActivityOutputViewModel)
            {
                return CreateTemplate(typeof(SmartActivityOutputViewModel), typeof(SmartActivityOutputView));
            }

            if (item is UserDefinedOutputPathViewModel)
            {
                return CreateTemplate(typeof(UserDefinedOutputPathViewModel), typeof(UserDefinedOutputPathView));
            }

            return null;
        }

        private static DataTemplate CreateTemplate(Type viewModelType, Type viewType)
        {
            EnsureThat.Ensure.Any.IsNotNull(viewModelType);
            EnsureThat.Ensure.Any.IsNotNull(viewType);

            // For SmartActivityOutputViewModel this yields <DataTemplate DataType="{x:Type
            // vm:SmartActivityOutputViewModel}"><v:SmartActivityOutputView /></DataTemplate>; the
            // doubled braces escape literal braces in the interpolated string.
            string templateText = $"<DataTemplate DataType=\"{{x:Type vm:{viewModelType.Name}}}\"><v:{viewType.Name} /></DataTemplate>";
            ParserContext mapping = new ParserContext();
            mapping.XamlTypeMapper = new XamlTypeMapper(new string[0]);

            // Ties the vm and v prefixes to each type's CLR namespace and assembly, and the
            // matching XmlnsDictionary entries below let the parser resolve those prefixes in the
            // template text.
            mapping.XamlTypeMapper.AddMappingProcessingInstruction("vm", viewModelType.Namespace, viewModelType.Assembly.FullName);
            mapping.XamlTypeMapper.AddMappingProcessingInstruction("v", viewType.Namespace, viewType.Assembly.FullName);

            mapping.XmlnsDictionary.Add("", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
            mapping.XmlnsDictionary.Add("x", "http://schemas.microsoft.com/winfx/2006/xaml");
            mapping.XmlnsDictionary.Add("vm", "vm");
            mapping.XmlnsDictionary.Add("v", "v");

            return (DataTemplate)XamlReader.Parse(templateText, mapping);
        }
    }
}

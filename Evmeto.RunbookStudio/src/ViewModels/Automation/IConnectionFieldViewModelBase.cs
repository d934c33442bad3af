/*
 * Describes one input field of a connection: its type name, name and help text, its required and
 * has-value flags, and a settable FluentValidation result.
 */
using Evmeto.RunbookStudio.Models;
using FluentValidation.Results;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public interface IConnectionFieldViewModelBase
    {
        bool HasValue { get; }
        BrowserType BrowserType { get; }
        bool IsRequired { get; }
        string TypeName { get; }
        string Name { get; }
        string HelpText { get; }
        ValidationResult ValidationResult { get; set; }
    }
}

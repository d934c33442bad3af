/*
 * One runbook job parameter: the Parameter model, its name, display name, description, CLR type
 * and type name, default value and required flag. Value is an untyped, settable object, and
 * ValidationResult holds its FluentValidation outcome. The interface raises ReactiveUI
 * notifications and is disposable.
 */
using FluentValidation.Results;
using Evmeto.RunbookStudio.Models;
using ReactiveUI;
using System;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public interface IRunbookJobParameterViewModel : IReactiveObject, IDisposable
    {
        object DefaultValue { get; }
        string Description { get; }
        string DisplayName { get; }
        bool IsRequired { get; }
        Parameter Parameter { get; }
        string ParameterName { get; }
        Type ParameterType { get; }
        string TypeName { get; }
        ValidationResult ValidationResult { get; set; }
        object Value { get; set; }
        string Id { get; }
    }
}

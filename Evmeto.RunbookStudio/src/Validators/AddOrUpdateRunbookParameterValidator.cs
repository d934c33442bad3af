/*
 * Declares FluentValidation rules for adding or editing a runbook parameter. The name must be
 * present, start with a letter, avoid a case-insensitive list of reserved names and be unique by
 * the view model's own IsNameUnique flag. When the parameter is optional and a default value is
 * used, the default is checked against the declared type: non-empty for string, parseable for int
 * and bool. IsValidName and InitReserved are public static helpers usable without an instance.
 */
using FluentValidation;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Validators
{
    /// <summary>
    /// Validator for runbook parameters
    /// </summary>
    [PublicAPI]
    public class AddOrUpdateRunbookParameterValidator : AbstractValidator<IAddOrUpdateRunbookParameterViewModel>
    {
        /// <summary>
        /// Built on first use and shared by every validator instance; the set compares
        /// case-insensitively, so "TRUE" and "Args" are rejected like "true" and "args".
        /// </summary>
        private static readonly Lazy<HashSet<string>> Reserved = new Lazy<HashSet<string>>(InitReserved);

        /// <summary>
        /// Initializes a new instance of the <see cref="AddOrUpdateRunbookParameterValidator "/> class.
        /// </summary>
        public AddOrUpdateRunbookParameterValidator()
        {
            RuleFor(x => x.ParameterName)
                .NotEmpty()
                .WithMessage("You must specify a parameter name.");

            // Format and reserved checks run only for non-empty names, leaving the empty case to
            // the required rule so only one message appears.
            RuleFor(x => x.ParameterName)
                .Must(IsValidName)
                .When(x => x.ParameterName.IsNotNullOrEmpty())
                .WithMessage("The name can contain only letters, numbers and underscores. The name must begin with a letter.");

            RuleFor(x => x.ParameterName)
                .Must(IsNotReservedKeyword)
                .When(x => x.ParameterName.IsNotNullOrEmpty())
                .WithMessage(x => $"The name '{x.ParameterName}' is reserved. Please enter a different name.");

            RuleFor(x => x)
                .Must(x => x.IsNameUnique)
                .When(x => x.ParameterName.IsNotNullOrEmpty())
                .WithName("ParameterName")
                .WithMessage("You must provide a unique parameter name.");

            // Default-value rules apply only to optional parameters; a required parameter's
            // default is not checked.
            Unless(x => x.IsRequired, AddDefaultValidation);
        }

        private static bool IsNotReservedKeyword(string value)
        {
            return !Reserved.Value.Contains(value);
        }

        /// <summary>
        /// Determines whether the parameter name is valid.
        /// </summary>
        /// <param name="value">The name.</param>
        /// <returns>True if name is valid.</returns>
        public static bool IsValidName(string value)
        {
            // The name must begin with an ASCII letter and continue with word characters, so "a_1"
            // passes while "1a" and "my-param" fail.
            return value.IsNotNullOrEmpty() && value.IsMatch("^[A-Za-z]\\w*$", RegexOptions.None);
        }

        /// <summary>
        /// Initializes the reserved.
        /// </summary>
        /// <returns>List of reserved names.</returns>
        public static HashSet<string> InitReserved()
        {
            // Each call builds a fresh set; the Lazy field calls this once and reuses the result.
            return new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "args",
                "ConsoleFileName",
                "Error",
                "Event",
                "SourceEventArgs",
                "EventSubscriber",
                "ExecutionContext",
                "false",
                "foreach",
                "HOME",
                "Host",
                "input",
                "LastExitCode",
                "Matches",
                "MyInvocation",
                "NestedPromptLevel",
                "null",
                "PID",
                "PROFILE",
                "PSBoundParameters",
                "PSCmdlet",
                "PSCommandPath",
                "PSCulture",
                "PSDebugContext",
                "PSHOME",
                "PSItem",
                "PSScriptRoot",
                "PSUICulture",
                "PSVersionTable",
                "PWD",
                "Sender",
                "ShellId",
                "StackTrace",
                "switch",
                "this",
                "true"
            };
        }

        private void AddDefaultValidation()
        {
            When(x => x.IsDefaultValueUsed, () =>
            {
                // Only string parameters need a non-empty default; the int and bool rules below
                // check that the value parses instead.
                RuleFor(x => x.DefaultValue)
                    .NotEmpty()
                    .WithMessage("You must provide a default value.")
                    .When(x => x.ParameterType == typeof(string));

                // A null default becomes a null string, which TryParse rejects, so a missing
                // integer default fails; "42" passes and "4.2" does not.
                RuleFor(x => x.DefaultValue)
                    .Must(x => int.TryParse(x?.ToString(), out _))
                    .WithMessage("The default value is not a valid integer.")
                    .When(x => x.ParameterType == typeof(int));

                // bool.TryParse accepts "true" or "false" in any letter case; values such as "yes"
                // or "1" fail.
                RuleFor(x => x.DefaultValue)
                    .Must(x => bool.TryParse(x?.ToString(), out _))
                    .WithMessage("The default value is not a valid boolean.")
                    .When(x => x.ParameterType == typeof(bool));
            });
        }
    }
}

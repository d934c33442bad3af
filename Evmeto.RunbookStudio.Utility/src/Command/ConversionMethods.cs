using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using EnsureThat;
using Evmeto.RunbookStudio.Common;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Utility.Command
{
    /// <summary>
    ///     Provides extension methods to convert to built-in models.
    /// </summary>
    public static class ConversionMethods
    {
        /// <summary>
        ///     Convert to <see cref="PowerShellCommand" />.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>A new <see cref="PowerShellCommand" />.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="value" /> is <see langword="null" />.</exception>
        public static PowerShellCommand Convert(this CommandInfo value)
        {
            if (value == null) throw new ArgumentNullException("value");

            // An alias is reported as the command it resolves to, so the result carries the
            // target's name, module and parameters.
            if (value is AliasInfo alias) return Convert(alias.ResolvedCommand);

            // Module fields stay null when the command has no module. Output types whose Type is
            // null are dropped; the rest are given by assembly-qualified name.
            return new PowerShellCommand
            {
                ModuleName = value.ModuleName,
                ModulePath = value.Module?.Path,
                ModuleId = value.Module?.Guid.ToString("D"),
                Version = value.Module?.Version.ToString(),
                Name = value.Name,
                OutputTypes = value.OutputType.Where(x => x.Type != null).Select(x => x.Type.AssemblyQualifiedName).ToList(),
                ParameterSets = value.ParameterSets.Select(x => x.Convert()).ToList()
            };
        }

        /// <summary>
        ///     Convert to <see cref="ParameterSet" />.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>A new <see cref="ParameterSet" />.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="value" /> is <see langword="null" />.</exception>
        public static ParameterSet Convert(this CommandParameterSetInfo value)
        {
            if (value == null) throw new ArgumentNullException("value");

            return new ParameterSet(value.Name)
            {
                IsDefault = value.IsDefault,
                Syntax = value.ToString(),
                Parameters = value.Parameters.Select(x => x.Convert()).ToList()
            };
        }

        /// <summary>
        ///     Convert to <see cref="Parameter" />.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>A new <see cref="Parameter" />.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="value" /> is <see langword="null" />.</exception>
        public static Parameter Convert(this CommandParameterInfo value)
        {
            if (value == null) throw new ArgumentNullException("value");

            // A parameter allows null or empty strings only if that attribute is declared on it; a
            // null Attributes list means neither.
            return new Parameter(value.Name)
            {
                Description = value.HelpMessage,
                IsRequired = value.IsMandatory,
                TypeName = value.ParameterType.FullName,
                Values = value.ParameterType.ListAllowedValues().ToList(),
                AllowNull = value.Attributes?.Any(x => x is AllowNullAttribute) == true,
                AllowEmptyString = value.Attributes?.Any(x => x is AllowEmptyStringAttribute) == true
            };
        }

        /// <summary>
        ///     Lists the common allowed values for a type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>A sequence of values.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="type" /> is <see langword="null" />.</exception>
        public static IEnumerable<SmartOption> ListAllowedValues(this Type type)
        {
            Ensure.Any.IsNotNull(type, nameof(type));

            // Nullable<T> is unwrapped so that, for example, bool? offers the same True/False
            // options as bool.
            if (type.IsNullable()) type = Nullable.GetUnderlyingType(type);
            // GetUnderlyingType gives null for a type that isn't a closed Nullable<T>; such a type
            // has no listed values.
            if (type == null) return Enumerable.Empty<SmartOption>();

            // Enum values are offered by name only, without their numeric values.
            if (type.IsEnum) return Enum.GetNames(type).Select(x => new SmartOption(x));

            // Switch parameters are treated as booleans: two options, true and false, labelled
            // with bool's own strings.
            if (type == typeof(bool) || type == typeof(SwitchParameter))
                return new[]
                {
                    new SmartOption(true, bool.TrueString),
                    new SmartOption(false, bool.FalseString)
                };

            // Any other type is free-form, so no options are listed.
            return Enumerable.Empty<SmartOption>();
        }

        /// <summary>
        ///     Convert to <see cref="PowerShellModule" />.
        /// </summary>
        /// <param name="source">The <see cref="PSModuleInfo" /> to convert from.</param>
        /// <returns>A new <see cref="PowerShellModule" />.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="source" /> is <see langword="null" />.</exception>
        public static PowerShellModule ToPowerShellModule(this PSModuleInfo source)
        {
            if (source == null) throw new ArgumentNullException("source");

            // A missing version or company becomes an empty string rather than null.
            var target = new PowerShellModule(source.Name)
            {
                Path = source.Path,
                Version = source.Version?.ToString() ?? string.Empty,
                CompanyName = source.CompanyName ?? string.Empty
            };

            var exportedCommands = source.ExportedCommands;
            // Without an exported-command table, the module is returned with an empty command
            // list.
            if (exportedCommands == null) return target;

            // Only functions and cmdlets are listed; aliases and other exported command types are
            // left out.
            foreach (var commandInfo in exportedCommands.Values)
                switch (commandInfo.CommandType)
                {
                    case CommandTypes.Function:
                        target.Commands.Add(commandInfo.Name);
                        break;
                    case CommandTypes.Cmdlet:
                        target.Commands.Add(commandInfo.Name);
                        break;
                }

            return target;
        }
    }
}

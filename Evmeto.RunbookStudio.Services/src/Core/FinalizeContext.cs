/*
 * Collects parameter and filter values for one command activity, then turns them into parameter
 * bindings on that activity through a fluent builder. A caller first picks a parameter set with
 * UseParameterSet, then calls SetParameter for each command parameter and finishes on the returned
 * CommandParameterBuilder. That builder writes either a copied value, a constant, or a PowerShell
 * expression built from the collected values. The Splatting option decides whether generated
 * filter arrays and hashtables come out on one line or on several tab-indented lines.
 */
using EnsureThat;
using Evmeto.IntegrationModule.Discovery;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Evmeto.RunbookStudio.Services.Core
{
    public sealed class FinalizeContext : IFinalizeContext, ICommandActivityBuilder
    {
        /// <summary>
        /// Never null, since the constructor falls back to a default FinalizeOptions;
        /// IsSplattingEnabled reads it.
        /// </summary>
        private readonly FinalizeOptions _options;

        public FinalizeContext([NotNull] CommandActivity commandActivity, FinalizeOptions options = null)
        {
            CommandActivity = Ensure.Any.IsNotNull(commandActivity, nameof(commandActivity));

            _options = options ?? new FinalizeOptions();

            Properties = new Dictionary<string, string>();
            ParameterDefinitions = new List<Parameter>();
            FilterDefinitions = new List<SmartFilter>();
            ParameterValues = new Dictionary<string, IDataSource>();
            FilterValues = new List<FilterValue>();
        }

        public CommandActivity CommandActivity { get; }

        public IDictionary<string, string> Properties { get; }

        public IList<Parameter> ParameterDefinitions { get; }

        public IList<SmartFilter> FilterDefinitions { get; }

        public IDictionary<string, IDataSource> ParameterValues { get; }

        public IList<FilterValue> FilterValues { get; }

        public bool IsSplattingEnabled => _options.Splatting;


        public ParameterSet ParameterSet { get; private set; }

        public ICommandActivityBuilder UseParameterSet(string name)
        {
            // The resolved set can differ from the requested name, because GetParameterSet falls
            // back to the command's default set; the exception is thrown only when that fallback
            // is also null.
            ParameterSet = GetParameterSet(name) ?? throw InvalidParameterSetException(name);
            // Stores the resolved set's name, not the requested one, so asking for "Default" can
            // record "__AllParameterSets".
            CommandActivity.ParameterSet = ParameterSet.Name;
            return this;
        }

        string IFinalizeContext.ActivityName => CommandActivity.ActivityType.CommandName;

        public bool IsParameterSet(string id)
        {
            // A key mapped to a NullDataSource counts as not set here, although
            // ListParametersThatAreSet still returns that key.
            return ParameterValues.TryGetValue(id, out IDataSource value) &&
                !(value is NullDataSource);
        }

        public string GenerateFilterExpression(IFormatProvider formatProvider)
        {
            // With no filters the result is the literal empty array, which ToFilterExpression
            // compares against to decide whether to omit an optional parameter.
            if (!FilterValues.Any())
            {
                return "@()";
            }

            var formatter = new SmartFilterFormatter(FilterDefinitions, formatProvider);

            // Filters are sorted by Id so the output is the same whatever order they were added
            // in; each operand text comes from SmartFilterFormatter using FilterDefinitions.
            var expressions =
                FilterValues
                    .OrderBy(x => x.Id)
                    .Select(
                        x =>
                        {
                            var operand = formatter.Format(x.Id, x.DataSource);

                            if (!IsSplattingEnabled)
                            {
                                // Gives one line per filter, for example [PSCustomObject]@{Id =
                                // 'Name'; Operator = 'Eq'; Value = <operand>}.
                                return $@"[PSCustomObject]@{{Id = '{x.Id}'; Operator = '{x.Operation}'; Value = {operand}}}";
                            }

                            else
                            {
                                return
                                    $@"[PSCustomObject]@{{" +
                                        $@"{Environment.NewLine}" +
                                        $@"		Id = '{x.Id}'" +
                                        $@"{Environment.NewLine}" +
                                        $@"		Operator = '{x.Operation}'" +
                                        $@"{Environment.NewLine}" +
                                        $@"		Value = {operand}" +
                                        $@"{Environment.NewLine}" +
                                    @"	}";
                            }
                        });

            if (!IsSplattingEnabled)
            {
                // Two filters with Ids "b" and "a" become @(<a object>,<b object>), comma-joined
                // with no spaces.
                return $@"@({string.Join(",", expressions)})";
            }
            else
            {
                // Puts each object on its own line, indented one tab inside @( and ).
                return
                    $@"@(" +
                    $@"{Environment.NewLine}" +
                    $@"	" +
                    string.Join($@"{Environment.NewLine}" + $@"	", expressions) +
                    $@"{Environment.NewLine}" +
                    $@")";
            }
        }

        public bool IsFilterSet(string id)
        {
            // Matches Ids without regard to case.
            return FilterValues.Any(x => x.Id.Equals(id, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerable<string> ListFiltersThatAreSet()
        {
            // Grouping yields each distinct Id once, compared by exact case.
            return FilterValues.GroupBy(x => x.Id).Select(x => x.Key);
        }

        public IEnumerable<string> ListParametersThatAreSet()
        {
            return ParameterValues.Keys;
        }

        [NotNull]
        ICommandParameterBuilder ICommandActivityBuilder.SetParameter(string name)
        {
            // Looks only in the set chosen by UseParameterSet, so calling this before
            // UseParameterSet, or with an unknown name, throws InvalidOperationException.
            var parameter = GetCommandParameter(name) ?? throw InvalidParameterSetException(name);
            return new CommandParameterBuilder(this, parameter);
        }

        [NotNull]
        private ICommandActivityBuilder SetParameter(string name, IDataSource value)
        {
            // Writing through the indexer replaces any earlier value for the same name.
            CommandActivity.Parameters[name] = value;
            return this;
        }

        [NotNull]
        private ICommandActivityBuilder SetParameter(Parameter parameter, string sourceName, IFormatProvider formatProvider = null)
        {
            // If no value was collected under sourceName, the activity is left unchanged and the
            // parameter stays unbound.
            if (!ParameterValues.TryGetValue(sourceName, out IDataSource dataSource))
            {
                return this;
            }

            // Reformats only constant values, and only when the provider supplies an
            // ICustomFormatter; the parameter Id is passed as the format string with invariant
            // culture.
            if (formatProvider != null
                && dataSource is ConstantValueDataSource value
                && formatProvider.GetFormat(typeof(ICustomFormatter)) is ICustomFormatter customFormatter)
            {
                var formattedValue = customFormatter.Format(
                        parameter.Id,
                        value.Value,
                        CultureInfo.InvariantCulture);

                dataSource = new ConstantValueDataSource(formattedValue);
            }

            CommandActivity.Parameters[parameter.Id] = dataSource;
            return this;
        }

        private Exception InvalidParameterSetException(string name) =>
            new InvalidOperationException($@"The parameter set {name} is not valid for the {CommandActivity.ActivityType.CommandName} command.");

        private ParameterSet GetParameterSet(string name)
        {
            // Because && binds tighter than ||, a set matches when its name equals the requested
            // one, or when it is "__AllParameterSets" and "Default" was requested; both
            // comparisons ignore case.
            return CommandActivity.ActivityType.ParameterSets.FirstOrDefault(x =>
                    x.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)
                 || x.Name.Equals("__AllParameterSets", StringComparison.InvariantCultureIgnoreCase)
                 && name.Equals("Default", StringComparison.InvariantCultureIgnoreCase)
            ) ?? CommandActivity.ActivityType.GetDefaultParameterSet();
        }

        /// <summary>
        /// Null when no set has been chosen yet, or when no parameter in it has that Id, ignoring
        /// case.
        /// </summary>
        private Parameter GetCommandParameter(string name) =>
            ParameterSet?.Parameters.FirstOrDefault(x => x.Id.Equals(name, StringComparison.InvariantCultureIgnoreCase));

        private class CommandParameterBuilder : ICommandParameterBuilder
        {
            private readonly FinalizeContext _parent;
            /// <summary>
            /// Set by UsingTag and kept on this builder; it decides which dynamic parameters
            /// GetHashTableExpression includes.
            /// </summary>
            private string _tag;

            public CommandParameterBuilder([NotNull] FinalizeContext parent, [NotNull] Parameter parameter)
            {
                _parent = Ensure.Any.IsNotNull(parent, nameof(parent));
                Parameter = Ensure.Any.IsNotNull(parameter, nameof(parameter));
            }

            private Parameter Parameter { get; }

            public ICommandActivityBuilder ToParameter(string name)
            {
                // Copies the collected value stored under name onto this parameter's Id.
                return _parent.SetParameter(Parameter, name);
            }

            public ICommandActivityBuilder ToParameter(string name, IFormatProvider formatProvider)
            {
                return _parent.SetParameter(Parameter, name, formatProvider);
            }

            public ICommandActivityBuilder ToConstantValue(object value)
            {
                // If no value is supplied and the parameter isn't required,
                // just omit the parameter
                if (!Parameter.IsRequired && value == null)
                {
                    return _parent;
                }
                // A null value for a required parameter is still written, as a constant carrying
                // the parameter's type name.
                return _parent.SetParameter(Parameter.Id, new ConstantValueDataSource(value, Parameter.TypeName));
            }

            public ICommandActivityBuilder ToPowerShellExpression(string expression)
            {
                return _parent.SetParameter(Parameter.Id, new PowerShellExpressionDataSource(expression));
            }

            public ICommandParameterBuilder UsingTag(string name)
            {
                _tag = name;
                return this;
            }

            public ICommandActivityBuilder ToFilterExpression(IFormatProvider formatProvider)
            {
                string value = _parent.GenerateFilterExpression(formatProvider);

                // If no filters are set and the parameter isn't required,
                // just omit the parameter
                if (value.Equals("@()", StringComparison.Ordinal)
                    && !Parameter.IsRequired)
                {
                    return _parent;
                }

                // A required parameter with no filters still gets "@()" as its value.
                return ToPowerShellExpression(value);
            }

            public ICommandActivityBuilder ToHashTableExpression(IFormatProvider formatProvider)
            {
                var value = GetHashTableExpression(formatProvider);

                // If no parameters are set and the parameter isn't required,
                // just omit it
                if (value.Equals("@{}", StringComparison.Ordinal)
                    && !Parameter.IsRequired)
                {
                    return _parent;
                }

                // A required parameter with nothing to include still gets "@{}" as its value.
                return ToPowerShellExpression(value);
            }

            private string GetHashTableExpression(IFormatProvider formatProvider)
            {
                var parameterValues = new Dictionary<string, string>();
                var formatter = new SmartParameterFormatter(_parent.ParameterDefinitions, formatProvider);

                // Only dynamic definitions that also have a collected value are considered.
                foreach (var param in _parent.ParameterDefinitions.Where(x => x.IsDynamic))
                {
                    if (!_parent.ParameterValues.TryGetValue(param.Id, out IDataSource value))
                    {
                        continue;
                    }

                    // Without a tag, only untagged parameters are taken; with a tag, only those
                    // whose Tag matches it exactly.
                    if (_tag.IsNullOrEmpty() && param.Tag.IsNotNullOrEmpty())
                    {
                        continue;
                    }

                    if (_tag.IsNotNullOrEmpty() && !_tag.Equals(param.Tag, StringComparison.Ordinal))
                    {
                        continue;
                    }

                    // Keys are wrapped in single quotes, so an Id such as Region becomes 'Region'.
                    string paramName = $"'{param.Id}'";
                    string paramValue = formatter.Format(param.Id, value);
                    parameterValues[paramName] = paramValue;
                }

                // Sorted keys keep the output stable; the values are produced by
                // SmartParameterFormatter.
                var parameters = parameterValues.Keys
                    .OrderBy(x => x)
                    .ToList();

                if (!parameters.Any())
                {
                    return $@"@{{}}";
                }

                if (_parent.IsSplattingEnabled)
                {
                    // Output as a multi-line hashtable
                    return
                        $@"@{{" +
                        $@"{Environment.NewLine}" +
                        $@"	" +
                        string.Join($@"{Environment.NewLine}" + $@"	", parameters.Select(x => x + " = " + parameterValues[x])) +
                        $@"{Environment.NewLine}" +
                        $@"}}";
                }
                else
                {
                    // Output as a single-line hashtable
                    return
                        $@"@{{" +
                        string.Join("; ", parameters.Select(x => x + " = " + parameterValues[x])) +
                        $@"}}";
                }
            }
        }
    }
}

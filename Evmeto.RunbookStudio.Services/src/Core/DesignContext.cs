/*
 * Collects an activity's design metadata into a single SmartDesign. Each Add call builds a model
 * object (a Parameter, SmartFilter or SmartOutput) and appends it to the matching SmartDesign list
 * at once. It then returns a fluent builder that changes that same object in place, so builder
 * calls take effect with no final build step, and the order of Add calls sets the order within
 * each list. Properties holds current values keyed by parameter id, and AddDiscovery reads it to
 * seed a default, so it must be filled before that call. Each option builder hands WithOption back
 * to its parent, letting option chains keep adding to the same parameter or filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EnsureThat;
using Evmeto.IntegrationModule.Discovery;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Services.Core
{
    public class DesignContext : IDesignContext
    {
        /// <summary>
        /// Backing store for Properties; the default string comparer makes keys case-sensitive, so
        /// "Host" and "host" are separate entries.
        /// </summary>
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();

        public DesignContext()
        {
            // Created once and exposed get-only, so every Add call on this context appends to the
            // same design.
            SmartDesign = new SmartDesign();
        }

        public SmartDesign SmartDesign { get; }

        public string ActivityName { get; set; }

        /// <summary>
        /// Discovery parameters start cascading and required, and take their default from
        /// Properties under the same id; e.g. with Properties["Server"] set to "x", the new
        /// parameter's DefaultValue is "x".
        /// </summary>
        public IDiscoveryParameterBuilder AddDiscovery(string id)
        {
            // The bool result is ignored; on a missing key currentValue is null, so DefaultValue
            // stays null.
            Properties.TryGetValue(id, out var currentValue);

            var parameter = new Parameter(id)
            {
                IsCascading = true,
                IsRequired = true,
                DefaultValue = currentValue
            };
            // Added before the builder is returned, so the parameter is part of the design even if
            // no builder method is ever called; ids are not checked for duplicates.
            SmartDesign.Parameters.Add(parameter);

            return new DiscoveryParameterBuilder(parameter);
        }

        public IActivityFilterBuilder AddFilter(string id)
        {
            var filter = new SmartFilter(id);
            SmartDesign.Filters.Add(filter);

            return new ActivityFilterBuilder(filter);
        }

        public IActivityOutputBuilder AddOutput(string id)
        {
            var output = new SmartOutput(id);
            SmartDesign.Outputs.Add(output);

            return new ActivityOutputBuilder(output);
        }

        /// <summary>
        /// A null type throws; AddUnique stores the full name, so adding the same type twice leaves
        /// one entry, and returning this allows chaining.
        /// </summary>
        public IDesignContext AddOutputType(Type type)
        {
            Ensure.Any.IsNotNull(type, nameof(type));

            SmartDesign.OutputTypes.AddUnique(type.FullName);

            return this;
        }

        /// <summary>
        /// Unlike AddDiscovery, no flags are set and no default is read from Properties; the
        /// builder's constructor gives the parameter the string type name.
        /// </summary>
        public IActivityParameterBuilder AddParameter(string id)
        {
            var newParameter = new Parameter(id);
            SmartDesign.Parameters.Add(newParameter);

            return new ActivityParameterBuilder(newParameter);
        }

        public string ChangedProperty { get; set; }
        /// <summary>
        /// Ordinal, case-sensitive match; a null ChangedProperty yields false, and e.g.
        /// ChangedProperty "Port" with name "port" also yields false.
        /// </summary>
        public bool HasPropertyChanged(string name)
        {
            return ChangedProperty?.Equals(name, StringComparison.Ordinal) ?? false;
        }

        /// <summary>
        /// Returns the live dictionary, so writes through Properties are seen by later AddDiscovery
        /// calls.
        /// </summary>
        public IDictionary<string, string> Properties => _properties;

        private class DiscoveryParameterBuilder : IDiscoveryParameterBuilder
        {
            private readonly Parameter _parameter;

            public DiscoveryParameterBuilder(Parameter parameter)
            {
                _parameter = parameter;
            }

            /// <summary>
            /// Inverts the flag: IsOptional() makes the parameter not required, while
            /// IsOptional(false) makes it required again.
            /// </summary>
            public IDiscoveryParameterBuilder IsOptional(bool value = true)
            {
                _parameter.IsRequired = !value;
                return this;
            }

            public IDiscoveryParameterBuilder WithDescription(string description)
            {
                _parameter.Description = description;
                return this;
            }

            /// <summary>
            /// FileFilter is always overwritten, so calling this with no argument sets it to null.
            /// </summary>
            public IDiscoveryParameterBuilder WithFileBrowser(string filter = null)
            {
                _parameter.BrowserType = BrowserType.File;
                _parameter.FileFilter = filter;
                return this;
            }

            /// <summary>
            /// Only switches the browser type; any FileFilter set earlier is left as it was.
            /// </summary>
            public IDiscoveryParameterBuilder WithFolderBrowser()
            {
                _parameter.BrowserType = BrowserType.Folder;
                return this;
            }

            /// <summary>
            /// Calls made through the IDiscoveryParameterBuilder interface land here, while calls
            /// on the concrete type use the public WithOption below; both add the option the same
            /// way.
            /// </summary>
            IOptionBuilder IDiscoveryParameterBuilder.WithOption(object value)
            {
                var smartOption = new SmartOption(value);
                _parameter.Values.Add(smartOption);
                return new OptionBuilder(this, smartOption);
            }

            /// <summary>
            /// The cast sends the array to the IEnumerable overload instead of resolving back to
            /// this method.
            /// </summary>
            public IDiscoveryParameterBuilder WithOptions(params object[] values)
            {
                return WithOptions((IEnumerable<object>) values);
            }

            public IDiscoveryParameterBuilder WithOptions(IEnumerable<object> values)
            {
                // A null sequence is treated as empty; each value becomes an option with no
                // display name, and duplicates are kept.
                foreach (var value in values ?? Enumerable.Empty<object>())
                {
                    _parameter.Values.Add(new SmartOption(value));
                }

                return this;
            }

            /// <summary>
            /// Sets the default directly, replacing any value seeded from Properties by
            /// AddDiscovery.
            /// </summary>
            public IDiscoveryParameterBuilder WithValue(object value)
            {
                _parameter.DefaultValue = value;
                return this;
            }

            /// <summary>
            /// Despite the name, this adds selectable options through WithOptions rather than
            /// setting DefaultValue.
            /// </summary>
            public IDiscoveryParameterBuilder WithValues(params object[] values)
            {
                return WithOptions(values.ToList());
            }

            public IDiscoveryParameterBuilder WithValues(IEnumerable<object> values)
            {
                return WithOptions(values);
            }

            public IOptionBuilder WithOption(object value)
            {
                var smartOption = new SmartOption(value);
                _parameter.Values.Add(smartOption);
                return new OptionBuilder(this, smartOption);
            }

            /// <summary>
            /// Because WithOption delegates to the parent, a chain such as
            /// WithOption(1).WithDisplayName("One").WithOption(2) adds two options to the same
            /// parameter.
            /// </summary>
            private class OptionBuilder : IOptionBuilder
            {
                private readonly IDiscoveryParameterBuilder _parent;
                private readonly SmartOption _smartOption;

                public OptionBuilder(IDiscoveryParameterBuilder parent, SmartOption smartOption)
                {
                    _parent = Ensure.Any.IsNotNull(parent, nameof(parent));
                    _smartOption = Ensure.Any.IsNotNull(smartOption, nameof(smartOption));
                }

                public IOptionBuilder WithDisplayName(string displayName)
                {
                    // Ensure throws on a null or empty display name, so an option keeps either no
                    // name or a non-empty one.
                    _smartOption.DisplayName = Ensure.String.IsNotNullOrEmpty(displayName, nameof(displayName));
                    return this;
                }

                public IOptionBuilder WithOption(object value)
                {
                    return _parent.WithOption(value);
                }
            }
        }

        private class ActivityParameterBuilder : IActivityParameterBuilder
        {
            private static readonly Type DefaultParameterType = typeof(string);
            private readonly Parameter _parameter;

            private Type ParameterType { get; set; } = DefaultParameterType;

            public ActivityParameterBuilder(Parameter parameter)
            {
                Ensure.Any.IsNotNull(parameter, nameof(parameter));

                _parameter = parameter;
                // Set in the constructor so a parameter never given WithDataType still reports
                // System.String.
                _parameter.TypeName = ParameterType.FullName;
            }

            public IActivityParameterBuilder AllowEmptyString(bool value = true)
            {
                _parameter.AllowEmptyString = value;
                return this;
            }

            public IActivityParameterBuilder AllowNull(bool value = true)
            {
                _parameter.AllowNull = value;
                return this;
            }

            public IActivityParameterBuilder IsDynamic(bool value = true)
            {
                _parameter.IsDynamic = value;
                return this;
            }

            /// <summary>
            /// Sets IsRequired in the direct sense, the opposite polarity to the discovery
            /// builder's IsOptional.
            /// </summary>
            public IActivityParameterBuilder IsMandatory(bool value = true)
            {
                _parameter.IsRequired = value;
                return this;
            }

            /// <summary>
            /// The secure flag is stored on the model as IsPassword.
            /// </summary>
            public IActivityParameterBuilder IsSecure(bool value = true)
            {
                _parameter.IsPassword = value;
                return this;
            }

            /// <summary>
            /// The type is dereferenced at once, so a null argument throws a NullReferenceException
            /// here.
            /// </summary>
            public IActivityParameterBuilder WithDataType(Type type)
            {
                ParameterType = type;
                _parameter.TypeName = type.FullName;
                return this;
            }

            public IActivityParameterBuilder WithDefaultValue(object value)
            {
                _parameter.DefaultValue = value;
                return this;
            }

            public IActivityParameterBuilder WithDescription(string value)
            {
                _parameter.Description = value;
                return this;
            }

            public IActivityParameterBuilder WithDisplayName(string value)
            {
                _parameter.DisplayName = value;
                return this;
            }

            public IOptionBuilder WithOption(object value)
            {
                var smartOption = new SmartOption(value);
                _parameter.Values.Add(smartOption);
                return new OptionBuilder(this, smartOption);
            }

            /// <summary>
            /// Each value goes through WithOption so all options are built alike; a null sequence
            /// throws when enumerated.
            /// </summary>
            public IActivityParameterBuilder WithOptions(IEnumerable<object> values)
            {
                foreach (var value in values)
                {
                    WithOption(value);
                }

                return this;
            }

            /// <summary>
            /// Since object[] matches exactly, this resolves to the params overload of WithOptions,
            /// not the IEnumerable one.
            /// </summary>
            public IActivityParameterBuilder WithValues(params object[] values)
            {
                return WithOptions(values);
            }

            public IActivityParameterBuilder WithOptions(params object[] values)
            {
                foreach (var value in values)
                {
                    WithOption(value);
                }

                return this;
            }

            public IActivityParameterBuilder WithTag(string value)
            {
                _parameter.Tag = value;
                return this;
            }

            public IActivityParameterBuilder WithValues(IEnumerable<object> values)
            {
                return WithOptions(values);
            }

            private class OptionBuilder : IOptionBuilder
            {
                private readonly IActivityParameterBuilder _parent;
                private readonly SmartOption _smartOption;

                public OptionBuilder(IActivityParameterBuilder parent, SmartOption smartOption)
                {
                    _parent = Ensure.Any.IsNotNull(parent, nameof(parent));
                    _smartOption = Ensure.Any.IsNotNull(smartOption, nameof(smartOption));
                }

                public IOptionBuilder WithDisplayName(string displayName)
                {
                    _smartOption.DisplayName = Ensure.String.IsNotNullOrEmpty(displayName, nameof(displayName));
                    return this;
                }

                public IOptionBuilder WithOption(object value)
                {
                    return _parent.WithOption(value);
                }
            }
        }

        /// <summary>
        /// The filter type starts as string, and a numeric type is switched back to string whenever
        /// the filter has options.
        /// </summary>
        private class ActivityFilterBuilder : IActivityFilterBuilder
        {
            private static readonly Type DefaultFilterType = typeof(string);
            private readonly SmartFilter _filter;

            private Type FilterType { get; set; } = DefaultFilterType;

            public ActivityFilterBuilder(SmartFilter filter)
            {
                _filter = filter;
                // Gives a filter with no WithDataType call the System.String type name.
                _filter.TypeName = FilterType.FullName;
            }

            /// <summary>
            /// For example, after WithOption("a"), WithDataType(typeof(int)) keeps the
            /// System.String type name, yet Relations are still chosen from int because they use
            /// the passed type, not FilterType.
            /// </summary>
            public IActivityFilterBuilder WithDataType(Type type)
            {
                FilterType = type.IsNumericType() && _filter.Values.Any() ? DefaultFilterType : type;
                _filter.TypeName = FilterType.FullName;
                _filter.Relations = type.SelectFilterRelations();

                return this;
            }

            public IActivityFilterBuilder WithDisplayName(string value)
            {
                _filter.DisplayName = value;
                return this;
            }

            public IActivityFilterBuilder WithIgnoreCase()
            {
                _filter.IsIgnoreCaseSupported = true;
                return this;
            }

            /// <summary>
            /// Replaces Relations by casting the enum value, so whichever of this and WithDataType
            /// runs last decides the relations.
            /// </summary>
            public IActivityFilterBuilder WithOperators(FilterOperator value)
            {
                _filter.Relations = (Relations)value;
                return this;
            }

            public IOptionBuilder WithOption(object value)
            {
                // Unlike the parameter builders, a null option value throws here before anything
                // is added.
                var smartOption = new SmartOption(Ensure.Any.IsNotNull(value, nameof(value)));
                _filter.Values.Add(smartOption);

                // A non-numeric type is kept as is when options are added.
                if (!FilterType.IsNumericType())
                {
                    return new OptionBuilder(this, smartOption);
                }

                // With a numeric type, adding an option switches it back to string, so a numeric
                // type name does not survive alongside options in either call order.
                FilterType = DefaultFilterType;
                _filter.TypeName = FilterType.FullName;
                return new OptionBuilder(this, smartOption);
            }

            public IActivityFilterBuilder WithOptions(params object[] values)
            {
                foreach (var value in values)
                {
                    WithOption(value);
                }

                return this;
            }

            public IActivityFilterBuilder WithOptions(IEnumerable<object> values)
            {
                foreach (var value in values)
                {
                    WithOption(value);
                }

                return this;
            }

            /// <summary>
            /// Behaves the same as WithOptions: each value is added as an option through
            /// WithOption.
            /// </summary>
            public IActivityFilterBuilder WithValues(IEnumerable<object> values)
            {
                foreach (var value in values)
                {
                    WithOption(value);
                }

                return this;
            }

            private class OptionBuilder : IOptionBuilder
            {
                private readonly IActivityFilterBuilder _parent;
                private readonly SmartOption _smartOption;

                public OptionBuilder(IActivityFilterBuilder parent, SmartOption smartOption)
                {
                    _parent = Ensure.Any.IsNotNull(parent, nameof(parent));
                    _smartOption = Ensure.Any.IsNotNull(smartOption, nameof(smartOption));
                }

                public IOptionBuilder WithDisplayName(string displayName)
                {
                    _smartOption.DisplayName = Ensure.String.IsNotNullOrEmpty(displayName, nameof(displayName));
                    return this;
                }

                public IOptionBuilder WithOption(object value)
                {
                    return _parent.WithOption(value);
                }
            }
        }

        /// <summary>
        /// Unlike the parameter and filter builders, the constructor sets no TypeName; it changes
        /// only through WithDataType.
        /// </summary>
        private class ActivityOutputBuilder : IActivityOutputBuilder
        {
            private readonly SmartOutput _output;

            public ActivityOutputBuilder(SmartOutput output)
            {
                _output = output;
            }

            public IActivityOutputBuilder WithDataType(Type value)
            {
                // A null type is rejected before the type name is read.
                Ensure.Any.IsNotNull(value, nameof(value));
                _output.TypeName = value.FullName;
                return this;
            }

            public IActivityOutputBuilder WithDescription(string value)
            {
                _output.Description = value;
                return this;
            }

            public IActivityOutputBuilder WithDisplayName(string value)
            {
                _output.DisplayName = value;
                return this;
            }
        }
    }
}

using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Newtonsoft.Json;
using Sqo.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// Linked parameter model class
    /// </summary>
    public sealed class Parameter
    {
        /// <summary>
        /// JSON constructor. Id must be non-empty, and DisplayName falls back to the id. TypeName
        /// defaults to System.String and BrowserType to None.
        /// </summary>
        [JsonConstructor]
        public Parameter(string id, string displayName = null)
        {
            // Ensure throws for a null or empty id, so JSON without an id cannot build a
            // Parameter.
            Id = Ensure.String.IsNotNullOrEmpty(id, nameof(id));
            DisplayName = displayName ?? id;
            TypeName = typeof(string).FullName;
            BrowserType = BrowserType.None;
        }

        /// <summary>
        /// The null-conditionals let a null other reach the id check in the chained constructor
        /// instead of failing with a NullReferenceException.
        /// </summary>
        public Parameter(Parameter other) : this(other?.Id, other?.DisplayName)
        {
            Ensure.Any.IsNotNull(other, nameof(other));

            AllowEmptyString = other.AllowEmptyString;
            AllowNull = other.AllowNull;
            BrowserType = other.BrowserType;
            DefaultValue = other.DefaultValue;
            Description = other.Description;
            FileFilter = other.FileFilter;
            IsCascading = other.IsCascading;
            IsDynamic = other.IsDynamic;
            IsRequired = other.IsRequired;
            IsPassword = other.IsPassword;
            Tag = other.Tag;
            TypeName = other.TypeName;
            // Each option is copied into a new SmartOption, so editing the copy's values leaves
            // the source list untouched.
            Values = other.Values.Select(x => new SmartOption(x)).ToList();
        }
        /// <summary>
        /// Skips the id check and the defaults, leaving Id, DisplayName and TypeName null.
        /// </summary>
        public Parameter() { }

        /// <summary>
        /// Value should be able to be null
        /// </summary>
        public bool AllowNull { get; set; }

        /// <summary>
        /// Value should be able to be empty string
        /// </summary>
        public bool AllowEmptyString { get; set; }

        /// <summary>
        /// Values chosen from a browser or pre-defined values
        /// </summary>
        public BrowserType BrowserType { get; set; }

        /// <summary>
        /// Default value
        /// </summary>
        [Ignore]
        public object DefaultValue { get; set; }

        /// <summary>
        /// Description of the parameter
        /// </summary>
        [Text]
        public string Description { get; set; }

        /// <summary>
        /// Friendly name for the parameter
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Filter to apply if [BrowserType]=BrowserType.File
        /// </summary>
        [Ignore]
        public string FileFilter { get; set; }

        /// <summary>
        /// Parameter ID
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Pre-defined values depend on default pre-defined values
        /// </summary>
        public bool IsCascading { get; set; }

        /// <summary>
        /// Value is required
        /// </summary>
        public bool IsRequired { get; set; }

        /// <summary>
        /// Values are dynamically generated based on selections
        /// </summary>
        public bool IsDynamic { get; set; }

        /// <summary>
        /// Value is obsfucated when shown to the user
        /// </summary>
        public bool IsPassword { get; set; }

        /// <summary>
        /// Type of value
        /// </summary>
        public string TypeName { get; set; }

        /// <summary>
        /// User-defined tag
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// Collection of pre-defined values
        /// </summary>
        [Ignore]
        [JsonIgnore]
        [JsonProperty(Required = Required.Default)]
        public List<SmartOption> Values
        {
            // Created on first read, so the getter never returns null.
            get { return _values ?? (_values = new List<SmartOption>()); }
            // Stores a copy, so later changes to the caller's collection do not show up here. A
            // null value throws.
            set { _values = value.ToList(); }
        }

        [Ignore]
        List<SmartOption> _values = new List<SmartOption>();

        public override string ToString()
        {
            // For example, DisplayName "Computer" and Id "ComputerName" give "Computer
            // (ComputerName)".
            return DisplayName + " (" + Id + ")";
        }
    }
}

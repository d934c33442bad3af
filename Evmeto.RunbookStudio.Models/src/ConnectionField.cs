using System.Collections.Generic;
using System.Linq;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// A field of a connection type.
    /// </summary>
    public sealed class ConnectionField
    {
        private List<string> _values;

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the full name of the field's .NET type.
        /// </summary>
        public string TypeName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the value is encrypted.
        /// </summary>
        public bool IsEncrypted { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the field may be left empty.
        /// </summary>
        public bool IsOptional { get; set; }

        /// <summary>
        /// Gets or sets the default value.
        /// </summary>
        public string DefaultValue { get; set; }

        /// <summary>
        /// Gets or sets whether the value is picked with a file or folder browser.
        /// </summary>
        public BrowserType BrowserType { get; set; }

        /// <summary>
        /// Gets or sets the file filter of the browser when <see cref="BrowserType"/> is File.
        /// </summary>
        public string FileFilter { get; set; }

        /// <summary>
        /// Gets or sets the values to pick from.
        /// </summary>
        public List<string> Values
        {
            get => _values ?? (_values = new List<string>());
            set => _values = value;
        }

        /// <summary>
        /// Returns a copy with its own list of values.
        /// </summary>
        public ConnectionField Copy()
        {
            var copy = (ConnectionField)MemberwiseClone();
            copy.Values = Values.ToList();
            return copy;
        }

        /// <inheritdoc />
        public override string ToString() => Name;
    }
}

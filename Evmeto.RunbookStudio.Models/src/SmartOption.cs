/*
 * Models an option whose identity is the string form of a value, paired with an editable display
 * name. Equality, hashing and the == and != operators all compare only Value, so options that
 * differ only in display name are treated as equal.
 */
namespace Evmeto.RunbookStudio.Models
{
    using System;
    using EnsureThat;
    using Newtonsoft.Json;

    public sealed class SmartOption : IEquatable<SmartOption>
    {
        /// <summary>
        /// This constructor handles creating a new <see cref="SmartOption"/> based on a string object value
        /// to ensure backwards compatibility with options that used string.
        /// </summary>
        /// <param name="value">
        /// The value of the smart option.
        /// </param>
        /// <param name="displayName">
        /// Friendly name.
        /// </param>
        [JsonConstructorAttribute]
        public SmartOption(object value, string displayName = null)
        {
            // Any non-null value is turned into a string with ToString, so the integer 5 and the
            // string "5" produce equal options.
            this.Value = Ensure.Any.IsNotNull(value, nameof(value)).ToString();
            this.DisplayName = displayName ?? this.Value.ToString();
        }

        public SmartOption(SmartOption other)
        {
            Ensure.Any.IsNotNull(other, nameof(other));

            this.Value = other.Value;
            this.DisplayName = other.DisplayName;
        }

        public string Value { get; }

        public string DisplayName { get; set; }

        public bool Equals(SmartOption other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return this.Value.Equals(other.Value);
        }

        public override bool Equals(object obj)
        {
            if (this == obj)
            {
                return true;
            }

            return obj is SmartOption other && this.Equals(other);
        }

        public override int GetHashCode()
        {
            // Only Value is hashed, to match Equals, so changing DisplayName never moves an option
            // within a hash set or dictionary.
            return this.Value.GetHashCode() * 397;
        }

        public static bool operator ==(SmartOption left, SmartOption right)
        {
            // Static object.Equals handles null on either side before calling the instance Equals,
            // so these operators do not call themselves recursively.
            return Equals(left, right);
        }

        public static bool operator !=(SmartOption left, SmartOption right)
        {
            return !Equals(left, right);
        }

        public override string ToString()
        {
            // Value "5" with DisplayName "Five" gives "Five (5)", while a display name identical
            // to Value is printed alone.
            return this.Value.Equals(this.DisplayName, StringComparison.Ordinal) ? this.DisplayName : $"{this.DisplayName} ({this.Value})";
        }
    }
}

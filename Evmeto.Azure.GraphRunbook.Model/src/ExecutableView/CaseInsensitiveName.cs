/*
 * Immutable base for name types that compare, test equal and hash without regard to letter case,
 * so "Name" and "NAME" match and sort together. A name must be non-blank when constructed. Binary
 * serialization keeps only the string: GetObjectData writes it and the protected constructor reads
 * it back under one shared key.
 */
using EnsureThat;
using System;
using System.Runtime.Serialization;

namespace Evmeto.Azure.GraphRunbook.Model.ExecutableView
{
    [Serializable]
    public abstract class CaseInsensitiveName<T>
        : IEquatable<CaseInsensitiveName<T>>, IComparable<CaseInsensitiveName<T>>, ISerializable
    {
        /// <summary>
        /// GetObjectData and the deserializing constructor both use this key. Changing it stops
        /// data serialized under the old key from loading.
        /// </summary>
        const string SerializedNameKey = "CaseInsensitiveName`1+name";

        readonly string _name;

        protected CaseInsensitiveName(string name)
        {
            // Null, empty or whitespace-only names are rejected here, so a constructed name always
            // has visible text.
            _name = Ensure.String.IsNotNullOrWhiteSpace(name, nameof(name));
        }

        protected CaseInsensitiveName(SerializationInfo info, StreamingContext context)
        {
            _name = info.GetString(SerializedNameKey);
        }

        public int CompareTo(CaseInsensitiveName<T> other)
        {
            return CompareStrings(_name, other._name);
        }

        public bool Equals(CaseInsensitiveName<T> other)
        {
            return this == other;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(SerializedNameKey, _name);
        }

        public override bool Equals(object obj)
        {
            // This requires the same runtime type, so two different derived name types with equal
            // text are unequal here, even though == compares only the text.
            return obj != null && !(GetType() != obj.GetType()) && Equals((CaseInsensitiveName<T>)obj);
        }

        public override int GetHashCode()
        {
            // Upper-casing first gives "abc" and "ABC" the same hash, so names that test equal
            // land in the same dictionary bucket.
            return _name.ToUpperInvariant().GetHashCode();
        }

        public static bool operator ==(CaseInsensitiveName<T> x, CaseInsensitiveName<T> y)
        {
            // Both null gives true and exactly one null gives false. Otherwise the two texts are
            // compared with case ignored.
            return (object)x != null && (object)y != null ? AreStringsEqual(x._name, y._name) : (object)x == null && (object)y == null;
        }

        public static bool operator !=(CaseInsensitiveName<T> x, CaseInsensitiveName<T> y)
        {
            return !(x == y);
        }

        public override string ToString()
        {
            return _name;
        }

        static bool AreStringsEqual(string x, string y)
        {
            return CompareStrings(x, y) == 0;
        }

        static int CompareStrings(string x, string y)
        {
            return string.Compare(x, y, StringComparison.OrdinalIgnoreCase);
        }
    }
}

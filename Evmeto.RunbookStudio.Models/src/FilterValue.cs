/*
 * Filter condition pairing a parameter id with a relation and the data source that supplies the
 * compared value.
 */
using EnsureThat;
using Evmeto.RunbookStudio.Models.Extensions;
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// Parameter id, relation and value
    /// </summary>
    public sealed class FilterValue
    {
        public FilterValue(FilterValue other)
        {
            EnsureArg.IsNotNull(other, nameof(other));

            Id = other.Id;
            Operation = other.Operation;
            // Takes other.DataSource.Copy() instead of assigning the same reference.
            DataSource = other.DataSource.Copy();
        }

        public FilterValue(string id, Relations operation, IDataSource dataSource)
        {
            Id = id;
            Operation = operation;
            DataSource = dataSource;
        }

        [JsonConstructor]
        public FilterValue()
        {
            Operation = Relations.EqualTo;
            // Starts as an EqualTo comparison against a NullDataSource, so a deserialized filter
            // that lacks these properties still has a data source.
            DataSource = new NullDataSource();
        }

        public IDataSource DataSource { get; set; }
        public string Id { get; set; }
        public Relations Operation { get; set; }

        public override string ToString()
        {
            // A null Id renders as empty, so the text then begins with a space.
            return $"{Id} {Operation.GetFriendlyName()} {DataSource}";
        }
    }
}

using Evmeto.RunbookStudio.Common.Extensions;
using Newtonsoft.Json;
using System;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// A <see cref="IDataSource"/> whose value is the output property of another workflow activity.
    /// </summary>
    public sealed class ActivityOutputDataSource : IDataSource
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="ActivityOutputDataSource"/> class.
        /// </summary>
        /// <param name="activityName">The name of the source activity.</param>
        public ActivityOutputDataSource(string activityName)
        {
            // A null name is rejected, but an empty one is accepted here and is reported by
            // ToString as undefined.
            ActivityName = EnsureThat.Ensure.String.IsNotNull(activityName, nameof(activityName));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivityOutputDataSource"/> class.
        /// </summary>
        /// <remarks>Use for deserialization only.</remarks>
        [JsonConstructor]
        public ActivityOutputDataSource()
        {
            // Starts empty rather than null so ToString and consumers read an unset source without
            // a null check; Path and TypeName are still left null.
            ActivityName = string.Empty;
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="ActivityOutputDataSource"/> class.
        /// </summary>
        /// <param name="other">An instance of <see cref="ActivityOutputDataSource"/> to copy.</param>
        public ActivityOutputDataSource(ActivityOutputDataSource other)
        {
            EnsureThat.EnsureArg.IsNotNull(other, nameof(other));

            // Copies all three fields; a field added later must be copied here as well or copies
            // will silently lose it.
            ActivityName = other.ActivityName;
            Path = other.Path;
            TypeName = other.TypeName;
        }

        /// <summary>
        /// Gets the name of the source activity.
        /// </summary>
        public string ActivityName { get; set; }

        /// <summary>
        /// Gets the path of the output property of the source activity.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Gets a string identifying the type of data that this DataSource provides.
        /// </summary>
        public string TypeName { get; set; }

        /// <summary>
        /// Accepts an <see cref="IDataSourceVisitor"/>.
        /// </summary>
        /// <param name="visitor">A visitor.</param>
        public void Accept(IDataSourceVisitor visitor)
        {
            // The null check runs first, so a null visitor fails as an argument error here and
            // never inside Visit.
            EnsureThat.Ensure.Any.IsNotNull(visitor, nameof(visitor));

            visitor.Visit(this);
        }

        /// <summary>
        /// Accepts an <see cref="IDataSource{T}"/>.
        /// </summary>
        /// <param name="visitor">A visitor.</param>
        /// <returns>The result of visiting this <see cref="IDataSource{T}"/> instance.</returns>
        public T Accept<T>(IDataSourceVisitor<T> visitor)
        {
            EnsureThat.Ensure.Any.IsNotNull(visitor, nameof(visitor));

            return visitor.Visit(this);
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // An unset source shows a fixed label rather than a trailing dot or empty quotes.
            if (string.IsNullOrEmpty(ActivityName))
            {
                return "Undefined (Activity)";
            }

            // Names with whitespace are quoted so the dotted form stays readable, e.g. My Step
            // gives 'My Step'.
            var activityName = ActivityName.ContainsWhiteSpace() ? $"'{ActivityName}'" : ActivityName;
            // With no path the whole activity output is meant, so no dot is added.
            if (Path.IsNullOrEmpty())
            {
                return $"{activityName} (Activity output)";
            }

            var path = Path.ContainsWhiteSpace() ? $"'{Path}'" : Path;

            // Example: activity Get-Item with path Name gives "Get-Item.Name (Activity output)".
            return $"{activityName}.{path} (Activity output)";
        }
    }
}

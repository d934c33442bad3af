using Newtonsoft.Json;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// A group of conditions.
    /// </summary>
    public sealed class GraphicalConditionGroup : IGraphicalCondition
    {
        private List<IGraphicalCondition> _conditions;

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphicalConditionGroup"/> class.
        /// </summary>
        /// <param name="logicalOperator">The logical operator.</param>
        /// <param name="items">The items.</param>
        public GraphicalConditionGroup(LogicalOperator logicalOperator, IEnumerable<IGraphicalCondition> items)
        {
            LogicalOperator = logicalOperator;
            // A copy is taken, so later changes to the caller's sequence are not reflected.
            _conditions = EnsureThat.Ensure.Any.IsNotNull(items, nameof(items)).ToList();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphicalConditionGroup"/> class.
        /// </summary>
        /// <remarks>Use for deserialization only.</remarks>
        [JsonConstructor]
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public GraphicalConditionGroup()
        {
            // And is the default operator when the JSON omits it.
            LogicalOperator = LogicalOperator.And;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphicalConditionGroup"/> class.
        /// </summary>
        /// <param name="logicalOperator">The logical operator.</param>
        public GraphicalConditionGroup(LogicalOperator logicalOperator)
        {
            // Conditions start unset and are created empty on first read.
            LogicalOperator = logicalOperator;
        }

        /// <summary>
        /// Gets or sets the items.
        /// </summary>
        /// <value>
        /// The items.
        /// </value>
        public List<IGraphicalCondition> Conditions
        {
            // Created on first read, so callers never see null.
            get => _conditions ?? (_conditions = new List<IGraphicalCondition>());
            // Stores the given list itself, not a copy, and null resets to a fresh empty list on
            // the next read.
            set => _conditions = value;
        }

        /// <summary>
        /// Gets or sets the logical operator.
        /// </summary>
        /// <value>
        /// The logical operator.
        /// </value>
        public LogicalOperator LogicalOperator { get; set; }

        /// <summary>
        /// Accepts an <see cref="IGraphicalConditionVisitor{T}" />.
        /// </summary>
        /// <typeparam name="T">The visitor return type.</typeparam>
        /// <param name="visitor">The visitor.</param>
        /// <returns>The result of visiting this <see cref="IGraphicalConditionVisitor{T}"/> instance.</returns>
        public T Accept<T>(IGraphicalConditionVisitor<T> visitor)
        {
            // A null visitor fails here with an argument error; child conditions are not visited
            // by this method.
            EnsureThat.Ensure.Any.IsNotNull(visitor, nameof(visitor));

            return visitor.Visit(this);
        }
    }
}

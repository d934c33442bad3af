using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// Represents a comparison between two operands.
    /// </summary>
    public sealed class GraphicalComparisonCondition : IGraphicalCondition
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GraphicalComparisonCondition"/> class.
        /// </summary>
        /// <param name="left">The left hand operand.</param>
        /// <param name="operator">The operator.</param>
        /// <param name="right">The right hand operand.</param>
        public GraphicalComparisonCondition(IDataSource left, ConditionOperator @operator, IDataSource right)
        {
            // Both operands must be non-null; use NullDataSource.Instance for an unset side.
            LeftOperand = EnsureThat.Ensure.Any.IsNotNull(left, nameof(left));
            RightOperand = EnsureThat.Ensure.Any.IsNotNull(right, nameof(right));
            // The operator is not checked against the operand types here; IsTypeSupported is
            // separate.
            Operator = @operator;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphicalComparisonCondition"/> class.
        /// </summary>
        /// <remarks>Use for deserialization only.</remarks>
        [JsonConstructor]
        public GraphicalComparisonCondition() : this(NullDataSource.Instance, ConditionOperator.EqualTo, NullDataSource.Instance)
        {
        }

        /// <summary>
        /// Gets or sets the left hand operand.
        /// </summary>
        public IDataSource LeftOperand { get; set; }

        /// <summary>
        /// Gets or sets the operator.
        /// </summary>
        public ConditionOperator Operator { get; set; }

        /// <summary>
        /// Gets or sets the right hand operand.
        /// </summary>
        public IDataSource RightOperand { get; set; }

        /// <summary>
        /// Accepts an <see cref="IGraphicalConditionVisitor{T}" />.
        /// </summary>
        /// <typeparam name="T">The visitor return type.</typeparam>
        /// <param name="visitor">The visitor.</param>
        /// <returns>The result of visiting this <see cref="IGraphicalConditionVisitor{T}"/> instance.</returns>
        public T Accept<T>(IGraphicalConditionVisitor<T> visitor)
        {
            EnsureThat.Ensure.Any.IsNotNull(visitor, nameof(visitor));

            return visitor.Visit(this);
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A<see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Example: "x (Constant value) EqualTo y (Constant value)".
            return $"{LeftOperand} {Operator} {RightOperand}";
        }
    }
}

/*
 * Round-trips data sources and graphical conditions through Json.NET with TypeNameHandling.Auto,
 * and checks the Copy and DeepCopy helpers. Each IDataSource kind must come back as the same
 * concrete type with the same text and type name. Nested condition groups keep their operators and
 * order. A deep copy turned into a group can be edited without changing the original.
 */
using System.Collections.Generic;
using System.Linq;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Extensions;
using Newtonsoft.Json;
using Xunit;

namespace EvmetoRunbookStudio.Tests.Models
{
    public class ConditionSerializationTests
    {
        /// <summary>
        /// Auto writes a $type property wherever the runtime type differs from the declared one, so
        /// members declared as interfaces are read back as their concrete classes.
        /// </summary>
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        /// <summary>
        /// Passing typeof(T) as the declared type makes the root value carry its type name when T
        /// is an interface, as with IDataSource.
        /// </summary>
        private static T RoundTrip<T>(T value) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value, typeof(T), Settings), Settings);

        /// <summary>
        /// There is one case per data source kind, and each is wrapped in its own argument array as
        /// MemberData requires.
        /// </summary>
        public static IEnumerable<object[]> DataSources => new IDataSource[]
        {
            new ActivityOutputDataSource("Get Item") { Path = "Name", TypeName = "System.String" },
            new CertificateAssetDataSource("Signing"),
            new ConnectionAssetDataSource("Sql"),
            new ConstantValueDataSource("Monday"),
            new CredentialAssetDataSource("Admin"),
            new EmptyStringConstantValueDataSource(),
            new NullConstantValueDataSource(),
            new NullDataSource(),
            new PowerShellExpressionDataSource("Get-Date"),
            new RetryDataDataSource(RetryDataType.OutputCount, "System.Int32"),
            new RunbookParameterDataSource("Target"),
            new VariableAssetDataSource("Threshold")
        }.Select(x => new object[] { x });

        [Theory]
        [MemberData(nameof(DataSources))]
        public void DataSourcesAreReadBackAndCopiedAsTheSameKind(IDataSource dataSource)
        {
            var read = RoundTrip(dataSource);
            var copy = dataSource.Copy();

            Assert.Equal(dataSource.GetType(), read.GetType());
            Assert.Equal(dataSource.ToString(), read.ToString());
            Assert.Equal(dataSource.TypeName, read.TypeName);
            Assert.Equal(dataSource.GetType(), copy.GetType());
            Assert.Equal(dataSource.ToString(), copy.ToString());
        }

        [Fact]
        public void NestedConditionsAreReadBack()
        {
            IGraphicalCondition condition = new GraphicalConditionGroup(LogicalOperator.Or, new IGraphicalCondition[]
            {
                new GraphicalComparisonCondition(new VariableAssetDataSource("Threshold"), ConditionOperator.GreaterThan, new ConstantValueDataSource(5)),
                new GraphicalConditionGroup(LogicalOperator.And, new IGraphicalCondition[]
                {
                    new GraphicalComparisonCondition(new RunbookParameterDataSource("Target"), ConditionOperator.Like, new ConstantValueDataSource("web*"))
                })
            });

            // The condition is wrapped in a ConditionalExpression so the group is read back
            // through that expression's GraphicalCondition member.
            var read = (GraphicalConditionGroup)RoundTrip(new ConditionalExpression(condition, true)).GraphicalCondition;

            Assert.Equal(LogicalOperator.Or, read.LogicalOperator);
            var first = Assert.IsType<GraphicalComparisonCondition>(read.Conditions[0]);
            // The text form shows each operand as its name with its kind in parentheses, on either
            // side of the operator.
            Assert.Equal("Threshold (Variable) GreaterThan 5 (Constant value)", first.ToString());
            var inner = Assert.IsType<GraphicalConditionGroup>(read.Conditions[1]);
            Assert.Equal(LogicalOperator.And, inner.LogicalOperator);
            Assert.Equal(ConditionOperator.Like, ((GraphicalComparisonCondition)inner.Conditions.Single()).Operator);
        }

        [Fact]
        public void AConditionIsEditedAsAGroupOfItsDeepCopy()
        {
            var comparison = new GraphicalComparisonCondition(new VariableAssetDataSource("Threshold"), ConditionOperator.EqualTo, new ConstantValueDataSource(1));

            // MakeGroup wraps a single comparison in an And group, and when called on a group it
            // returns that same group.
            var group = comparison.DeepCopy().MakeGroup();
            var copied = (GraphicalComparisonCondition)group.Conditions.Single();
            ((VariableAssetDataSource)copied.LeftOperand).VariableName = "Limit";

            Assert.Equal(LogicalOperator.And, group.LogicalOperator);
            Assert.Same(group, group.MakeGroup());
            // Renaming the copied variable leaves the original operand as Threshold, so DeepCopy
            // copies the data sources too.
            Assert.Equal("Threshold (Variable)", comparison.LeftOperand.ToString());
        }
    }
}

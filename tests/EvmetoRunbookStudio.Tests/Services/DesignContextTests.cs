/*
 * Checks how DesignContext records what a discovery module declares through its chained builder
 * calls and exposes it as SmartDesign: parameters, discovery parameters, filters, outputs and
 * output types. Each test declares items through chained calls and then reads the SmartDesign
 * lists. Those lists keep the order of the Add calls, which is why the tests can index them.
 */
using System;
using System.Linq;
using Evmeto.IntegrationModule.Discovery;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services.Core;
using Xunit;

namespace EvmetoRunbookStudio.Tests.Services
{
    public class DesignContextTests
    {
        [Fact]
        public void DiscoveryParameterTakesItsDefaultFromProperties()
        {
            IDesignContext context = new DesignContext();
            // A value already in Properties becomes the default of the discovery parameter with
            // the same name. Zone has no such value, so its default stays null.
            context.Properties["Region"] = "westeurope";

            context.AddDiscovery("Region").WithDescription("Where").WithOptions("westeurope", "northeurope");
            context.AddDiscovery("Zone").IsOptional();

            var design = ((DesignContext)context).SmartDesign;
            var region = design.Parameters[0];
            Assert.Equal("westeurope", region.DefaultValue);
            // A discovery parameter is cascading, and it is required unless IsOptional is called,
            // as Zone shows.
            Assert.True(region.IsCascading);
            Assert.True(region.IsRequired);
            Assert.Equal(new object[] { "westeurope", "northeurope" }, region.Values.Select(x => x.Value));
            Assert.Null(design.Parameters[1].DefaultValue);
            Assert.False(design.Parameters[1].IsRequired);
        }

        [Fact]
        public void OptionsCarryDisplayNamesAndChainOnTheSameParameter()
        {
            var context = new DesignContext();

            // Each WithDisplayName names the option added just before it, so the whole chain keeps
            // building the same Size parameter.
            context.AddParameter("Size").IsMandatory().WithOption(1).WithDisplayName("Small").WithOption(2).WithDisplayName("Large");

            var size = context.SmartDesign.Parameters.Single();
            // Integer options still give a parameter typed System.String.
            Assert.Equal("System.String", size.TypeName);
            Assert.True(size.IsRequired);
            Assert.Equal(new[] { "Small", "Large" }, size.Values.Select(x => x.DisplayName));
            // An empty display name is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => context.AddParameter("Other").WithOption(3).WithDisplayName(""));
        }

        [Fact]
        public void NumericFilterWithOptionsBecomesTextAndOperatorsBecomeRelations()
        {
            var context = new DesignContext();

            // A filter declared as int but given options is typed System.String, as the assertions
            // below check.
            context.AddFilter("Count").WithDataType(typeof(int)).WithOption(5);
            context.AddFilter("Name").WithDataType(typeof(string)).WithOperators(FilterOperator.EqualTo | FilterOperator.StartsWith).WithIgnoreCase();

            var count = context.SmartDesign.Filters[0];
            var name = context.SmartDesign.Filters[1];
            Assert.Equal("System.String", count.TypeName);
            // The FilterOperator flags map one to one onto the matching Relations flags.
            Assert.Equal(Relations.EqualTo | Relations.StartsWith, name.Relations);
            Assert.True(name.IsIgnoreCaseSupported);
            // A null option throws ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => context.AddFilter("Bad").WithOption(null));
        }

        [Fact]
        public void OutputTypesAreRecordedOnceByFullName()
        {
            var context = new DesignContext { ChangedProperty = "Region" };

            // Adding the same type twice leaves one entry, stored by its full name.
            context.AddOutputType(typeof(Uri)).AddOutputType(typeof(Uri));
            context.AddOutput("Id").WithDataType(typeof(Guid)).WithDisplayName("Identifier");

            Assert.Equal(new[] { "System.Uri" }, context.SmartDesign.OutputTypes);
            Assert.Equal("System.Guid", context.SmartDesign.Outputs.Single().TypeName);
            // HasPropertyChanged compares against ChangedProperty case-sensitively.
            Assert.True(context.HasPropertyChanged("Region"));
            Assert.False(context.HasPropertyChanged("region"));
        }
    }
}

/*
 * Checks the text and types of two exceptions made by ExceptionFactory. One is the list of missing
 * runbook modules, and the other is a missing connection named by id or by name.
 */
using System;
using Evmeto.RunbookStudio.Common.Exceptions;
using Xunit;

namespace EvmetoRunbookStudio.Tests.Common
{
    public class ExceptionFactoryTests
    {
        [Fact]
        public void MissingModulesAreListedInNumberedLines()
        {
            Exception exception = ExceptionFactory.RunbookDependencyNotFoundException(new[] { "Az.Accounts", "Az.Compute" });

            Assert.IsType<InvalidRunbookException>(exception);
            string[] lines = exception.Message.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            Assert.Equal(new[] { "", "1. Az.Accounts", "2. Az.Compute" }, new[] { lines[1], lines[2], lines[3] });
        }

        [Fact]
        public void AMissingConnectionIsNamedByIdOrByName()
        {
            // A GUID string is reported as an id; any other text, such as "Production", is
            // reported as a name.
            Exception byId = ExceptionFactory.ConnectionNotFoundException(Guid.NewGuid().ToString());
            Exception byName = ExceptionFactory.ConnectionNotFoundException("Production");

            Assert.IsType<SmartConnectionNotFoundException>(byId);
            Assert.Contains("with id", byId.Message);
            Assert.Equal("Could not find a connection with name 'Production'.", byName.Message);
        }
    }
}

/*
 * Cloud automation account record adding location, resource group and a synchronization-exclusion
 * flag to CloudResource. The name-and-parent constructor gets a new Guid and CreatedOnPrem status,
 * while the parameterless one leaves Id as Guid.Empty.
 */
using Sqo.Attributes;
using System;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// Represents a cloud automation account
    /// </summary>
    public sealed class AutomationAccount : CloudResource
    {
        public AutomationAccount(string name, Guid parentId) : base(name, parentId) { }

        public AutomationAccount() { }

        [Text]
        public string Location { get; set; }

        public bool IsExcludedFromSynchronization { get; set; }

        [Text]
        public string ResourceGroupName { get; set; }

        /// <summary>
        /// Double dispatch: calls the visitor's AutomationAccount overload.
        /// </summary>
        public override void Accept(ICloudResourceVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}

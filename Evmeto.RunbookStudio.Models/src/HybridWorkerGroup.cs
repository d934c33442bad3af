/*
 * Hybrid worker group record that adds credential and group type text to CloudResource, reusing
 * its constructors.
 */
using Sqo.Attributes;
using System;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// Hybrid worker group object
    /// </summary>
    public sealed class HybridWorkerGroup : CloudResource
    {
        public HybridWorkerGroup(string name, Guid parentId) : base(name, parentId) { }
        public HybridWorkerGroup() { }

        [Text]
        public string Credential { get; set; }

        [Text]
        public string GroupType { get; set; }
    }
}

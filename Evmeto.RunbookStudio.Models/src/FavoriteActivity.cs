using System;
using EnsureThat;
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// A command the user marked as a favourite or used recently. Two are equal when module and
    /// command name are, ignoring case, as PowerShell does.
    /// </summary>
    public sealed class FavoriteActivity : IEquatable<FavoriteActivity>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FavoriteActivity"/> class.
        /// </summary>
        /// <param name="moduleName">The name of the command's module.</param>
        /// <param name="commandName">The name of the command.</param>
        [JsonConstructor]
        public FavoriteActivity(string moduleName, string commandName)
        {
            ModuleName = moduleName;
            CommandName = Ensure.String.IsNotNullOrEmpty(commandName, nameof(commandName));
        }

        /// <summary>
        /// Gets the name of the command's module.
        /// </summary>
        public string ModuleName { get; }

        /// <summary>
        /// Gets the name of the command.
        /// </summary>
        public string CommandName { get; }

        /// <inheritdoc />
        public bool Equals(FavoriteActivity other)
        {
            return other != null
                && StringComparer.OrdinalIgnoreCase.Equals(ModuleName, other.ModuleName)
                && StringComparer.OrdinalIgnoreCase.Equals(CommandName, other.CommandName);
        }

        /// <inheritdoc />
        public override bool Equals(object obj) => Equals(obj as FavoriteActivity);

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return (StringComparer.OrdinalIgnoreCase.GetHashCode(ModuleName ?? string.Empty) * 397)
                ^ StringComparer.OrdinalIgnoreCase.GetHashCode(CommandName);
        }

        /// <inheritdoc />
        public override string ToString() => CommandName;
    }
}

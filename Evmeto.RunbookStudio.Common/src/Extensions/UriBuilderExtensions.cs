using System;
using EnsureThat;

namespace Evmeto.RunbookStudio.Common.Extensions
{
    /// <summary>
    /// Fluent edits of a UriBuilder when building API addresses from a host name.
    /// </summary>
    public static class UriBuilderExtensions
    {
        /// <summary>
        /// Removes the port, so the scheme's default port is used.
        /// </summary>
        public static UriBuilder ExlcudePort(this UriBuilder builder)
        {
            Ensure.Any.IsNotNull(builder, nameof(builder));

            builder.Port = -1;
            return builder;
        }

        /// <summary>
        /// Appends a path with exactly one slash between it and the existing path.
        /// </summary>
        public static UriBuilder AppendPath(this UriBuilder builder, string path)
        {
            Ensure.Any.IsNotNull(builder, nameof(builder));

            builder.Path = builder.Path.TrimEnd('/') + "/" + (path ?? string.Empty).TrimStart('/');
            return builder;
        }
    }
}

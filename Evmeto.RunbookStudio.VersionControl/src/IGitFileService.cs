/*
 * Streams repository files as string-keyed DynamicData change sets, with an optional filter
 * predicate.
 */
using System;
using DynamicData;

namespace Evmeto.RunbookStudio.VersionControl
{
    public interface IGitFileService : IDisposable
    {
        IObservable<IChangeSet<GitFileSystemInfo, string>> Connect(Func<GitFileSystemInfo, bool> predicate = null);
    }
}

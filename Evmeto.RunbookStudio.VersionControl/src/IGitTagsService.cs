/*
 * No member takes a repository or profile, so both come from the implementing instance. Creating a
 * tag and local Delete are synchronous, while each remote step returns a Task.
 */
using System;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Kernel;
using Evmeto.RunbookStudio.Models.Team;

namespace Evmeto.RunbookStudio.VersionControl
{
    public interface IGitTagsService : IDisposable
    {
        IObservable<IChangeSet<GitTag, string>> Connect(Func<GitTag, bool> predicate = null);

        GitTag CreateAnnotatedTag(string tagName, string message);

        GitTag CreateAnnotatedTag(string sha1, string tagName, string message);

        /// <summary>
        /// Takes tagName before sha1, the reverse of the annotated overload above.
        /// </summary>
        GitTag CreateTag(string tagName, string sha1);

        void Delete(GitTag tag);

        Task DeleteFromAllRemotesAsync(GitTag tag);

        Task DeleteFromRemoteAsync(GitRemote remote, GitTag tag);

        Optional<GitTag> Lookup(string tagName);

        Task PushToRemoteAsync(GitRemote remote, GitTag tag);
    }
}

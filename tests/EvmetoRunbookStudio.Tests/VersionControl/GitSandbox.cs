/*
 * Builds the repositories the version-control tests run against: an empty bare repository as
 * origin and a clone of it as the working copy. The clone is held open through Repo and described
 * to the application through Model. Write and Commit put files into the working copy and commit
 * them with a fixed signature, and PushHead sends the head branch to origin and sets it as
 * upstream. Dispose closes Repo before the base class deletes the folder.
 */
using System;
using System.IO;
using Evmeto.RunbookStudio.Models.Team;
using LibGit2Sharp;

namespace EvmetoRunbookStudio.Tests.VersionControl
{
    /// <summary>
    /// A bare repository serving as "origin" and a working clone of it, both in a temp folder that
    /// is deleted on dispose.
    /// </summary>
    internal sealed class GitSandbox : TempFolder
    {
        public GitSandbox()
            : base("rsgit-")
        {
            BarePath = System.IO.Path.Combine(Root, "origin.git");
            WorkPath = System.IO.Path.Combine(Root, "work");
            Repository.Init(BarePath, true);
            Repository.Clone(BarePath, WorkPath);
            Repo = new Repository(WorkPath);
            Model = new GitRepository("work", WorkPath);
        }

        public string Root => Path;

        public string BarePath { get; }

        public string WorkPath { get; }

        public Repository Repo { get; }

        public GitRepository Model { get; }

        /// <summary>
        /// Returns a new Signature on each call, always with the same name, email and time.
        /// </summary>
        public static Signature Author => new Signature("Jane Doe", "jane@contoso.com", new DateTimeOffset(2026, 1, 2, 3, 4, 5, TimeSpan.Zero));

        public new void Write(string relativePath, string content)
        {
            var path = System.IO.Path.Combine(WorkPath, relativePath);
            // Creates any folders missing from the relative path, so nested paths can be written.
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
        }

        public Commit Commit(string relativePath, string content, string message)
        {
            Write(relativePath, content);
            Commands.Stage(Repo, relativePath);
            return Repo.Commit(message, Author, Author);
        }

        public void PushHead()
        {
            var branch = Repo.Head;
            Repo.Network.Push(Repo.Network.Remotes["origin"], branch.CanonicalName);
            // Sets the remote and upstream so the head branch tracks origin and gets ahead and
            // behind counts.
            Repo.Branches.Update(branch, b => b.Remote = "origin", b => b.UpstreamBranch = branch.CanonicalName);
        }

        public override void Dispose()
        {
            // Closed first because the open repository may still hold its files while the folder
            // is deleted.
            Repo.Dispose();
            base.Dispose();
        }
    }
}

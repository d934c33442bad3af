/*
 * Checks GitProfilesService against a real database in a temp folder. The first test writes
 * profiles and removes one, disposes the service and database, then reopens both to find the
 * remaining profiles read back. It also looks profiles up by name, and by user name plus email,
 * ignoring case. The second test subscribes to Watch for one profile name and to Connect with a
 * filter, then adds and updates profiles to see which changes reach each subscriber.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DynamicData;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.VersionControl.Core;
using EvmetoRunbookStudio.Tests.Database;
using Xunit;

namespace EvmetoRunbookStudio.Tests.VersionControl
{
    public class GitProfilesServiceTests
    {
        [Fact]
        public void ProfilesAreKeptInTheDatabaseAndReadBackAtTheNextStart()
        {
            using (var folder = new TempDatabaseFolder())
            {
                using (var database = folder.Open())
                using (var service = new GitProfilesService(database))
                {
                    // A new database starts with no profiles.
                    Assert.Equal(0, service.Count);
                    service.AddOrUpdate(new GitProfile(GitProfile.DefaultProfileName, "Jane Doe", "jane@contoso.com"));
                    service.AddOrUpdate(new GitProfile("Work", "Jane Doe", "jane.doe@fabrikam.com"));
                    service.AddOrUpdate(new GitProfile("Old", "J. Doe", "old@contoso.com"));
                    // Value is read without checking HasValue because Old was added just above.
                    service.Remove(service.Lookup("Old").Value);
                }

                using (var database = folder.Open())
                using (var service = new GitProfilesService(database))
                {
                    // DefaultProfileName is stored as Default, and DefaultProfile finds that entry
                    // after the reopen.
                    Assert.Equal(new[] { "Default", "Work" }, service.Current.Select(x => x.ProfileName).OrderBy(x => x));
                    Assert.Equal("jane@contoso.com", service.DefaultProfile.Email);
                    Assert.Equal("jane.doe@fabrikam.com", service.Lookup("WORK").Value.Email);
                    // The two-argument lookup ignores case in both values and needs both to match;
                    // the last check shows that the right name with a wrong email finds nothing.
                    Assert.Equal("Work", service.Lookup("jane doe", "JANE.DOE@fabrikam.com").Value.ProfileName);
                    Assert.False(service.Lookup("Old").HasValue);
                    Assert.False(service.Lookup("Jane Doe", "nobody@contoso.com").HasValue);
                }
            }
        }

        [Fact]
        public void WatchAndConnectFollowChangesToProfilesAsTheirNamesAreWritten()
        {
            using (var folder = new TempDatabaseFolder())
            using (var database = folder.Open())
            using (var service = new GitProfilesService(database))
            {
                var watched = new List<Change<GitProfile, string>>();
                var workProfiles = new List<string>();
                using (service.Watch("Work").Subscribe(watched.Add))
                using (service.Connect(x => x.Email.EndsWith("@fabrikam.com", StringComparison.Ordinal)).Subscribe(changes => workProfiles.AddRange(changes.Select(c => c.Key))))
                {
                    service.AddOrUpdate(new GitProfile("Work", "Jane Doe", "jane@fabrikam.com"));
                    service.AddOrUpdate(new GitProfile("Home", "Jane Doe", "jane@contoso.com"));
                    service.AddOrUpdate(new GitProfile("Work", "Jane Doe", "jane.doe@fabrikam.com"));
                }

                // Watch for Work sees only that profile, as one Add and then one Update, and
                // nothing for Home.
                Assert.Equal(new[] { "Add", "Update" }, watched.Select(x => x.Reason.ToString()));
                Assert.Equal("jane.doe@fabrikam.com", watched.Last().Current.Email);
                // The email filter passes the Work add and update but not Home, so the Work key
                // appears twice.
                Assert.Equal(new[] { "Work", "Work" }, workProfiles);
            }
        }
    }
}

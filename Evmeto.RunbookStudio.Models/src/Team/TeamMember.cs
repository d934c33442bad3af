/*
 * Enums naming Git hosting options, with Description attributes supplying display text.
 */
using System.ComponentModel;

namespace Evmeto.RunbookStudio.Models.Team
{
    /// <summary>
    /// OnPremises is value zero, so a default GitHost is OnPremises; unlike the other members, it
    /// has no Description.
    /// </summary>
    public enum GitHost
    {
        OnPremises, 
        
        [Description("GitHub")]
        GitHub, 
        
        [Description("GitHub Enterprise")]
        GitHubEnterprise, 

        [Description("Azure DevOps")]
        AzureDevOps
    }

    /// <summary>
    /// A default GitProvider is Unknown. Its numbers differ from GitHost's: AzureDevOps is 1 here
    /// but 3 there, so the two enums don't map by integer value.
    /// </summary>
    public enum GitProvider
    {
        [Description("Unknown")]
        Unknown,

        [Description("Azure DevOps")]
        AzureDevOps,
        
        [Description("GitHub")]
        GitHub,
        
        [Description("GitHub Enterprise")]
        GitHubEnterprise,
        
        [Description("GitLab")]
        GitLab,
        
        [Description("GitLab Self-Managed")]
        GitLabSelfManaged,
        
        [Description("Bitbucket")]
        Bitbucket,
        
        [Description("Bitbucket Server")]
        BitbucketServer
    }
}

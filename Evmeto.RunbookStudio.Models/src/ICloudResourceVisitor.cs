/*
 * Declares the target of double dispatch for cloud resources. Each resource's Accept calls the
 * Visit overload for its own concrete type, as ConnectionTypeAsset and CredentialAsset do, so a
 * visitor handles every type without casting.
 */
namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// One overload per cloud resource type that overrides <see cref="CloudResource.Accept"/>.
    /// </summary>
    public interface ICloudResourceVisitor
    {
        void Visit(Subscription resource);
        void Visit(AutomationAccount resource);
        void Visit(RunbookAsset resource);
        void Visit(CertificateAsset resource);
        void Visit(ConnectionAsset resource);
        void Visit(ConnectionTypeAsset resource);
        void Visit(CredentialAsset resource);
        void Visit(VariableAsset resource);
        void Visit(ScheduleAsset resource);
        void Visit(JobSchedule resource);
        void Visit(Webhook resource);
    }
}

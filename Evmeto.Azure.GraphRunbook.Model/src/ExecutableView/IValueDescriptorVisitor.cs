/*
 * Visitor with one overload per value descriptor kind: constants, PowerShell expressions, activity
 * output, the four automation asset kinds, and runbook parameters. Adding a descriptor kind means
 * adding an overload here and to every implementer.
 */
namespace Evmeto.Azure.GraphRunbook.Model.ExecutableView
{
    public interface IValueDescriptorVisitor
    {
        void Visit(IConstantValueDescriptor valueDescriptor);
        void Visit(IPowerShellExpressionValueDescriptor valueDescriptor);
        void Visit(IActivityOutputValueDescriptor valueDescriptor);
        void Visit(IAutomationVariableValueDescriptor valueDescriptor);
        void Visit(IAutomationCertificateValueDescriptor valueDescriptor);
        void Visit(IAutomationCredentialValueDescriptor valueDescriptor);
        void Visit(IAutomationConnectionValueDescriptor valueDescriptor);
        void Visit(IRunbookParameterValueDescriptor valueDescriptor);
    }
}

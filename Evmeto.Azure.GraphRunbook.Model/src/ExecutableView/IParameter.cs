/*
 * Runbook input parameter with a case-insensitive name, a type name, a default value and an
 * optional flag.
 */
namespace Evmeto.Azure.GraphRunbook.Model.ExecutableView
{
    public interface IParameter
    {
        ParameterName Name { get; }
        object DefaultValue { get; }
        bool Optional { get; }
        string TypeName { get; }
    }
}

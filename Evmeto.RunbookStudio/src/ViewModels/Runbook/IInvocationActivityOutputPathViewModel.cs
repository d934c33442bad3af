/*
 * Exposes its result as a DynamicData Optional of OutputPathInfo, so readers check HasValue before
 * using the value.
 */
namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    #region Service view models

    public interface IInvocationActivityOutputPathViewModel
    {
        DynamicData.Kernel.Optional<Evmeto.RunbookStudio.Helpers.OutputPathInfo> Result { get;}
    }

    #endregion
}

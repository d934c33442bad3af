using System.Threading.Tasks;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.ViewModels.SharedResources
{
    /// <summary>
    /// Copies cloud assets into local assets; call CanCopy first to check whether an asset type is
    /// supported.
    /// </summary>
    public interface IAutomationAssetCollection
    {
        /// <summary>
        /// Checks if the asset can be copied to a local asset
        /// </summary>
        bool CanCopy(CloudResource asset);

        /// <summary>
        /// Copies a variable to a LocalAsset.
        /// Load() needs to be called before this
        /// </summary>
        Task CopyAssetAsync(VariableAsset variableAsset);

        /// <summary>
        /// Copies a local credential to a LocalAsset.
        /// Load() needs to be called before this
        /// </summary>
        Task CopyAssetAsync(CredentialAsset credentialAsset);

        /// <summary>
        /// Copies a connection to a LocalAsset
        /// Load() needs to be called before this
        /// </summary>
        Task CopyAssetAsync(ConnectionAsset connectionAsset);

        /// <summary>
        /// Copies a schedule to a LocalAsset
        /// Load() needs to be called before this
        /// </summary>
        Task CopyAssetAsync(ScheduleAsset scheduleAsset);

        /// <summary>
        /// Copies a runbook to a LocalAsset
        /// Load() needs to be called before this
        /// </summary>
        Task CopyAssetAsync(RunbookAsset runbookAsset);
    }
}

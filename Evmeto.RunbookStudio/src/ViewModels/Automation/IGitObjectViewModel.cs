/*
 * A tree node that adds only a get-only CanonicalName to ITreeNodeViewModel.
 */
namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public interface IGitObjectViewModel : ITreeNodeViewModel
    {
        string CanonicalName { get; }
    }
}

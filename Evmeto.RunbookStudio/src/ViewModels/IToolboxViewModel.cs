/*
 * Toolbox group that places an activity into a graphical runbook; the runbook argument defaults to
 * null when omitted.
 */
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.ViewModels
{
    public interface IToolboxViewModel : IGroupViewModel
    {
        void AddActivityToRunbook(Activity activity, IGraphicalRunbookViewModel runbook = null);
    }
}

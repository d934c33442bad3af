/*
 * Exposes a job's streams as a read-only observable collection of the Runbook namespace's
 * IJobStreamViewModel. Four settable flags cover error, output, verbose and warning streams, with
 * counts for output, verbose and warning entries.
 */
using System;
using System.Collections.ObjectModel;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public interface IRunbookJobStreamsViewModel : IDisposable
    {
        ReadOnlyObservableCollection<ViewModels.Runbook.IJobStreamViewModel> JobStreams { get; }
        int OutputCount { get;}
        bool ShowErrorStreams { get; set; }
        bool ShowOutputStreams { get; set; }
        bool ShowVerboseStreams { get; set; }
        bool ShowWarningStreams { get; set; }
        int VerboseCount { get;}
        int WarningCount { get;}
    }
}

/*
 * One job stream entry: stream type, text, summary and a nullable creation time, with a
 * parameterless command to show details.
 */
using System;
using System.Reactive;
using ReactiveUI;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public interface IJobStreamViewModel
    {
        ReactiveCommand<Unit, Unit> ShowStreamDetails { get;}
        DateTimeOffset? CreationTime { get;}
        JobStreamType StreamType { get;}
        string StreamText { get;}
        string Summary { get;}
    }
}

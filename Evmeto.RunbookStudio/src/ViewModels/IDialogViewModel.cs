/*
 * Base dialog contract: a nullable boolean result, following the WPF dialog convention, plus
 * disposal.
 */
using System;

namespace Evmeto.RunbookStudio.ViewModels
{
    public interface IDialogViewModel : IDisposable
    {
        bool? DialogResult { get; }
    }
}

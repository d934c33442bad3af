/*
 * Shows the stored Azure refresh interval as a number of seconds for editing, and writes it back
 * to the user options as a TimeSpan only when Save is called.
 */
using System;
using Evmeto.RunbookStudio.Interfaces;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu
{
    public sealed class AzureOptionsViewModel : OptionsGroupViewModel
    {
        private double _refreshInterval;

        public AzureOptionsViewModel(IUserOptions userOptions) : base("Azure", userOptions)
        {
            // Stored as a plain double so the view can bind a number; a 90-second interval shows
            // as 90.
            RefreshInterval = userOptions.AzureRefreshInterval.TotalSeconds;
        }

        public double RefreshInterval
        {
            get
            {
                return _refreshInterval;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _refreshInterval, value);
            }
        }

        public override void Save()
        {
            // Edits stay in this view model until Save runs, and FromSeconds turns the
            // constructor's conversion back into a TimeSpan.
            UserOptions.AzureRefreshInterval = TimeSpan.FromSeconds(RefreshInterval);
        }
    }
}

/*
 * A ReactiveUI status bar user control. On activation it binds connection status, status message,
 * repository name and path, branch, unpushed-commit count and change count from StatusBarViewModel
 * to its text blocks, tooltips and panel visibility. It also subscribes to the license status and
 * switches among three license indicators in code. The static formatters turn counts into singular
 * or plural tooltip text.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using Evmeto.RunbookStudio.Services.Core;
using Evmeto.RunbookStudio.ViewModels;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views
{
    /// <summary>
    /// Interaction logic for StatusBarView.xaml
    /// </summary>
    public partial class StatusBarView : StatusBarViewBase
    {
        public StatusBarView()
        {
            InitializeComponent();

            this.WhenActivated(cleanUp =>
            {
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanUp);

                // Each new license status redraws the license indicators through
                // OnLicenseStatusChanged.
                this.WhenAnyValue(x => x.ViewModel.AppLicenseStatus)
                    .Subscribe(OnLicenseStatusChanged)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.ConnectionStatus, v => v.ConnectionStatusText.Text)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.StatusMessage, v => v.StatusMessageText.Text)
                    .DisposeWith(cleanUp);

                // A null repository shows an empty name, and the next binding gives an empty path
                // tooltip.
                this.OneWayBind(ViewModel, vm => vm.Repository, v => v.RepositoryTextBlock.Text, x => x?.Name ?? string.Empty)
                    .DisposeWith(cleanUp);
                this.OneWayBind(ViewModel, vm => vm.Repository, v => v.RepositoryTextBlock.ToolTip, x => x?.Path ?? string.Empty)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.Branch, v => v.BranchTextBlock.Text)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.AheadCount, v => v.AheadCountTextBlock.Text)
                    .DisposeWith(cleanUp);
                this.OneWayBind(ViewModel, vm => vm.AheadCount, v => v.AheadCountPanel.ToolTip, FormatAheadCountTooltip)
                    .DisposeWith(cleanUp);
                // Null or 0 fails the comparison and hides the panel; Hidden, unlike Collapsed,
                // keeps its space in the layout.
                this.OneWayBind(ViewModel, vm => vm.AheadCount, v => v.AheadCountPanel.Visibility, v => v > 0 ? Visibility.Visible : Visibility.Hidden)
                    .DisposeWith(cleanUp);

                // The teams panel is removed from the layout entirely while no repository is set.
                this.OneWayBind(ViewModel, vm => vm.Repository, v => v.TeamsPanel.Visibility, x => x is null ? Visibility.Collapsed : Visibility.Visible)
                    .DisposeWith(cleanUp);

                // A count of 0 removes the changes panel, so the "No changes" tooltip text is not
                // seen while the count stays 0.
                this.OneWayBind(ViewModel, vm => vm.ChangeCount, v => v.ChangesPanel.Visibility, x => x == 0 ? Visibility.Collapsed : Visibility.Visible)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.ChangeCount, v => v.ChangesTextBlock.Text)
                    .DisposeWith(cleanUp);
                this.OneWayBind(ViewModel, vm => vm.ChangeCount, v => v.ChangesPanel.ToolTip, FormatChangesTooltip)
                    .DisposeWith(cleanUp);
            });
        }

        /// <summary>
        /// Exactly one of LicenseInfo, LicenseAlert and LicenseError is visible after each call.
        /// </summary>
        private void OnLicenseStatusChanged(AppLicenseStatus licenseStatus)
        {
            // A missing, invalid or expired license shows only the error indicator, and the days
            // text is left as it was.
            if (licenseStatus is null || !licenseStatus.IsValid || licenseStatus.IsExpired)
            {
                LicenseInfo.Visibility = Visibility.Collapsed;
                LicenseAlert.Visibility = Visibility.Collapsed;
                LicenseError.Visibility = Visibility.Visible;
                return;
            }

            // A valid license that is nearing expiry shows the alert indicator with the status
            // text as its tooltip and a days-remaining message.
            if (licenseStatus.IsNearingExpiration)
            {
                LicenseInfo.Visibility = Visibility.Collapsed;
                LicenseAlert.Visibility = Visibility.Visible;
                LicenseError.Visibility = Visibility.Collapsed;

                LicenseAlert.ToolTip = licenseStatus.ToString();
                var days = licenseStatus.DaysRemaining;
                // For example, 0 days gives "License expires today", 1 gives "tomorrow", and 5
                // gives "License expires in 5 days".
                DaysRemainingText.Text = days switch
                {
                    0 => "License expires today",
                    1 => "License expires tomorrow",
                    _ => $"License expires in {days} days"
                };
            }
            else
            {
                // A valid license that is not near expiry shows the info indicator and clears the
                // days text.
                LicenseInfo.Visibility = Visibility.Visible;
                LicenseAlert.Visibility = Visibility.Collapsed;
                LicenseError.Visibility = Visibility.Collapsed;
                LicenseInfo.ToolTip = licenseStatus.ToString();

                DaysRemainingText.Text = string.Empty;
            }
        }

        /// <summary>
        /// Null gives an empty tooltip, 1 gives "1 unpushed commit" and 3 gives "3 unpushed
        /// commits".
        /// </summary>
        private static string? FormatAheadCountTooltip(int? value)
        {
            return value switch
            {
                null => string.Empty,
                1 => "1 unpushed commit",
                _ => $"{value} unpushed commits"
            };
        }

        /// <summary>
        /// For example, 0 gives "No changes", 1 gives "1 change" and 4 gives "4 changes".
        /// </summary>
        private static string FormatChangesTooltip(int changeCount)
        {
            return changeCount switch
            {
                0 => "No changes",
                1 => "1 change",
                _ => $"{changeCount} changes"
            };
        }

        /// <summary>
        /// Builds the same days-remaining wording from a license object; a null license, or a null
        /// day count, gives an empty string.
        /// </summary>
        private static string? FormatLicenseWarning(Management.Common.Licensing.Model.RunbookStudioLicense? license)
        {
            var days = license?.GetDaysRemaining();
            return days switch
            {
                null => string.Empty,
                0 => "License expires today",
                1 => "License expires tomorrow",
                _ => $"License expires in {days} days"
            };
        }
    }

    /// <summary>
    /// A non-generic base class that XAML can name as the control's root type in place of
    /// ReactiveUserControl&lt;StatusBarViewModel&gt;.
    /// </summary>
    public abstract class StatusBarViewBase : ReactiveUserControl<StatusBarViewModel>
    {
    }
}

/*
 * Dialog for renaming a Git branch: while active it titles the window from the current name, warns
 * when the branch tracks another, validates and two-way binds the new name, and binds DialogResult
 * both ways.
 */
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;
using System.Windows;
using System.Windows.Controls;
using Evmeto.RunbookStudio.Converters;
using Evmeto.RunbookStudio.Extensions;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    public partial class RenameGitBranchView
    {
        public RenameGitBranchView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                // For example, a CurrentName of "main" gives the title "Rename main".
                d(this.OneWayBind(ViewModel, vm => vm.CurrentName, v => v.Title, name => "Rename " + name));

                d(this.OneWayBind(ViewModel, vm => vm.Tracking, v => v.Tracking.Text));
                // The null conversion hint leaves BoolToVisibilityConverter to turn IsTracking
                // into the panel's visibility.
                d(this.OneWayBind(ViewModel, vm => vm.IsTracking, v => v.WarningPanel.Visibility, null, new BoolToVisibilityConverter()));

                d(this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.OkButton));

                // The rule is found by the string "NewName", so renaming that property also means
                // changing this string.
                d(this.BindValidation(ViewModel, view => view.NewNameField, "NewName"));
                d(this.Bind(ViewModel, vm => vm.NewName, view => view.NewNameField.Text));

                d(this.Bind(ViewModel, vm => vm.DialogResult, view => view.DialogResult));
            });
        }
    }
}

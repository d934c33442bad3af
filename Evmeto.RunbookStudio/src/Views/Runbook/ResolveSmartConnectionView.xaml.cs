/*
 * Shows a window for resolving a smart connection that a runbook refers to but the studio lacks.
 * While the window is active, the connection list and its selected item follow the view model. One
 * of two headers is shown, chosen by the legacy flag, and the update-all checkbox is labelled with
 * the missing name. The add, import and OK buttons run commands, and a double-click runs the edit
 * command.
 */
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    using System.Diagnostics.CodeAnalysis;
    using System.Reactive;
    using System.Reactive.Linq;
    using System.Windows;
    using System.Windows.Input;
    using Evmeto.RunbookStudio.Common.Extensions;
    using Evmeto.RunbookStudio.Resources;

    using Evmeto.RunbookStudio.ViewModels.Runbook;

    /// <summary>
    /// A view that gets displayed when a smart connection imported from version control is missing from
    /// the runbook studio instance.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public abstract class ResolveSmartConnectionViewBase : ReactiveWindow<ResolveSmartConnectionViewModel>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ResolveSmartConnectionViewBase"/> class.
        /// Used at design time.
        /// </summary>
        protected ResolveSmartConnectionViewBase()
        {
        }
    }

    /// <summary>
    /// Interaction logic for ResolveSmartConnectionView.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class ResolveSmartConnectionView : ResolveSmartConnectionViewBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ResolveSmartConnectionView"/> class.
        /// </summary>
        public ResolveSmartConnectionView()
        {
            this.InitializeComponent();

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.Bind(this.ViewModel, vm => vm.UpdateAllActivities, v => v.UpdateAllActivitiesCheckbox.IsChecked));

                d(this.BindCommand(this.ViewModel, vm => vm.NewConnection, v => v.AddButton));
                d(this.BindCommand(this.ViewModel, vm => vm.Import, v => v.ImportButton));
                // The two header bindings use opposite converters, so for any value of
                // IsLegacyConnection exactly one header is visible and the other collapses.
                d(this.OneWayBind(this.ViewModel, vm => vm.IsLegacyConnection, v => v.LegacyHeaderText.Visibility, x => x ? Visibility.Visible : Visibility.Collapsed));
                d(this.OneWayBind(this.ViewModel, vm => vm.IsLegacyConnection, v => v.HeaderText.Visibility, x => x ? Visibility.Collapsed : Visibility.Visible));
                // The label is the UpdateAllSmartConnections resource template filled with the
                // missing name through FormatWith, so it is rebuilt whenever MissingConnectionName
                // changes.
                d(this.OneWayBind(this.ViewModel, vm => vm.MissingConnectionName, v => v.UpdateAllActivitiesCheckbox.Content, x => CommonStrings.UpdateAllSmartConnections.FormatWith(x)));

                // Because this binding is two-way, a DialogResult set by the view model reaches
                // the window, and in WPF that closes a window opened with ShowDialog.
                d(this.Bind(this.ViewModel, vm => vm.DialogResult, v => v.DialogResult));
                d(this.BindCommand(this.ViewModel, vm => vm.SaveAndClose, v => v.OkButton));
                d(this.OneWayBind(this.ViewModel, vm => vm.SmartConnections, v => v.SmartConnections.DataSource));
                // Two-way binding keeps the grid's active row and the view model's SelectedItem in
                // step, whichever side changes first.
                d(this.Bind(this.ViewModel, vm => vm.SelectedItem, v => v.SmartConnections.ActiveDataItem));
            });
        }

        private void SmartConnections_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // InvokeCommand sends a single Unit into EditConnection, and ReactiveUI executes the
            // command only if it can currently execute.
            Observable.Return(Unit.Default).InvokeCommand(this.ViewModel, x => x.EditConnection);
        }
    }
}

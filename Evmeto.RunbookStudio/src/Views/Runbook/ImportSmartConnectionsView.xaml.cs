/*
 * Connects the smart-connection import dialog's controls to its view model while the view is
 * active. The file path, password, duplicate behaviour and dialog result are bound in both
 * directions. The password box gets validation for the Password property, and the browse and OK
 * buttons run the view model's commands.
 */
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Controls;

    using Evmeto.RunbookStudio.Extensions;
    using Evmeto.RunbookStudio.ViewModels.Runbook;

    /// <summary>
    /// Interaction logic for ImportSmartConnectionsView.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class ImportSmartConnectionsView : ImportSmartConnectionsViewBase
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="ImportSmartConnectionsView"/> class.
        /// </summary>
        public ImportSmartConnectionsView()
        {
            this.InitializeComponent();
            // Each registration is handed to d, so it is disposed when the view deactivates and is
            // not stacked again on reactivation.
            this.WhenActivated(d =>
            {
                // Pushing every new view model into DataContext lets plain XAML bindings resolve
                // against it too.
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.Bind(this.ViewModel, vm => vm.FilePath, x => x.FilePathBox.Text));
                d(this.Bind(this.ViewModel, vm => vm.Password, v => v.PasswordBox.Password));
                d(this.Bind(this.ViewModel, vm => vm.DuplicateBehavior, v => v.DuplicateBehaviorBox.SelectedItem));
                d(this.Bind(this.ViewModel, vm => vm.DialogResult, v => v.DialogResult));

                d(this.BindValidation(this.ViewModel, v => v.PasswordBox, nameof(this.ViewModel.Password)));
                d(this.BindCommand(this.ViewModel, vm => vm.BrowseFilePath, v => v.BrowseButton));
                d(this.BindCommand(this.ViewModel, vm => vm.SaveAndClose, v => v.OkButton));
            });
        }
    }
}

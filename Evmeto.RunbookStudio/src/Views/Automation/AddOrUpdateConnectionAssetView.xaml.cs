/*
 * Code-behind for the dialog that adds or edits a connection asset. When the window loads, it puts
 * focus on the name box. While the window is active, it binds the title, lists, enabled states,
 * validation and two-way values to the view model, and each binding is passed to the activation
 * disposer so it is released on deactivation.
 */
namespace Evmeto.RunbookStudio.Views.Automation
{
    using ReactiveUI;
    using Evmeto.RunbookStudio.Extensions;
    using Evmeto.RunbookStudio.ViewModels.Automation;
    using System.Reactive.Linq;

    /// <summary>
    /// Interaction logic for AddOrUpdateConnectionAssetView.xaml.
    /// </summary>
    public partial class AddOrUpdateConnectionAssetView : ReactiveWindow<AddOrUpdateConnectionAssetViewModel>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AddOrUpdateConnectionAssetView"/> class.
        /// </summary>
        public AddOrUpdateConnectionAssetView()
        {
            this.InitializeComponent();

            // Focus waits for Loaded so the name box exists in a laid-out window before it takes
            // keyboard focus.
            this.Loaded += (sender, e) =>
            {
                this.ConnectionName.Focus();
            };

            this.WhenActivated(d =>
            {
                // Copying ViewModel into DataContext points any XAML bindings in the window at the
                // same view model, and DataContext follows whenever ViewModel changes.
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

                // The converter turns the flag into a caption: true gives "New Connection", false
                // gives "Edit Connection".
                d(this.OneWayBind(ViewModel, vm => vm.IsNewConnection, v => v.Title, x => x ? "New Connection" : "Edit Connection"));

                d(this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.Ok));

                d(this.BindValidation(ViewModel, v => v.ConnectionName, "ConnectionName"));
                d(this.BindValidation(ViewModel, v => v.ConnectionType, "ConnectionType"));
                d(this.BindValidation(ViewModel, v => v.Description, "Description"));
                d(this.OneWayBind(ViewModel, vm => vm.ConnectionTypes, v => v.ConnectionType.ItemsSource));
                d(this.OneWayBind(ViewModel, vm => vm.ConnectionFields, v => v.ConnectionFields.ItemsSource));

                // The type and name boxes are enabled only for a new connection, so when editing
                // an existing one both are disabled.
                d(this.OneWayBind(this.ViewModel, vm => vm.IsNewConnection, v => v.ConnectionType.IsEnabled));
                d(this.OneWayBind(this.ViewModel, vm => vm.IsNewConnection, v => v.ConnectionName.IsEnabled));

                d(this.Bind(ViewModel, vm => vm.ConnectionName, v => v.ConnectionName.Text));
                d(this.Bind(ViewModel, vm => vm.ConnectionType, v => v.ConnectionType.SelectedItem));
                d(this.Bind(ViewModel, vm => vm.Description, v => v.Description.Text));
                d(this.Bind(ViewModel, vm => vm.ConnectionType, x => x.ConnectionType.SelectedItem));
                // On a window shown with ShowDialog, setting DialogResult closes it, so the view
                // model can end the dialog by assigning this property.
                d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
            });
        }
    }
}

using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    /// <summary>
    /// Defines the XAML Base Class for the Link Condition Editor Window
    /// This base class is used to allow proper locator resolution for our view inside our XAML window
    /// </summary>
    public abstract class ActivityLinkConditionEditorViewBase : ReactiveWindow<ActivityLinkConditionEditorViewModel>
    {
        // Intentionally left blank.
    }

    /// <summary>
    /// Defines the XAML that the user will intereact with to edit a link condition
    /// </summary>
    public partial class LinkConditionEditorView : ActivityLinkConditionEditorViewBase
    {
        /// <summary>
        /// Creates a new instance of the LinkConditionEditorView class
        /// </summary>
        public LinkConditionEditorView()
        {
            InitializeComponent();

            // Bindings live only while the window is active; each one is disposed with cleanUp so
            // a reopened window does not hold stale subscriptions.
            this.WhenActivated(
                cleanUp =>
                {
                    // Binds our VM to our DataContext so that all child controls can bind automatically.
                    // Disposes of the binding when the clean up action is called.
                    this.WhenAnyValue(x => x.ViewModel)
                        .BindTo(this, x => x.DataContext)
                        .DisposeWith(cleanUp);

                    // RootCondition is a ViewModelViewHost, so the view shown for the condition is
                    // resolved from the type of LinkCondition; a null condition leaves the host
                    // empty.
                    this.OneWayBind(this.ViewModel, viewModel => viewModel.LinkCondition, view => view.RootCondition.ViewModel)
                        .DisposeWith(cleanUp);

                    // Errors from the view model appear beside the Save button; an empty message
                    // shows nothing.
                    this.OneWayBind(this.ViewModel, viewModel => viewModel.ErrorMessage, view => view.ErrorText.Text)
                        .DisposeWith(cleanUp);

                    this.BindCommand(this.ViewModel, vm => vm.SaveAndClose, v => v.SaveAndCloseButton)
                        .DisposeWith(cleanUp);

                    // Two-way so the view model sets DialogResult to close the dialog and report
                    // the outcome to the caller.
                    this.Bind(ViewModel, viewModel => viewModel.DialogResult, view => view.DialogResult)
                        .DisposeWith(cleanUp);
                }
            );
        }
    }
}

using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    /// <summary>
    /// Defines the XAML Base Class for the Retry Condition Editor Window
    /// This base class is used to allow proper locator resolution for our view inside our XAML window
    /// </summary>
    public abstract class RetryConditionEditorViewBase : ReactiveWindow<ExitConditionBuilderViewModel>
    {
        // Intentionally left blank.
    }

    /// <summary>
    /// Defines the XAML that the user will interact with to edit a retry condition
    /// </summary>
    public partial class RetryConditionEditorView : RetryConditionEditorViewBase
    {
        /// <summary>
        /// Creates a new instance of the RetryConditionEditorView class
        /// </summary>
        public RetryConditionEditorView()
        {
            InitializeComponent();

            // Bindings are created on activation and disposed with cleanUp, keeping a reopened
            // window free of duplicate subscriptions.
            this.WhenActivated(
                cleanUp =>
                {
                    // Binds our VM to our DataContext so that all child controls can bind automatically.
                    // Disposes of the binding when the clean up action is called.
                    this.WhenAnyValue(x => x.ViewModel)
                        .BindTo(this, x => x.DataContext)
                        .DisposeWith(cleanUp);

                    // RootCondition is a ViewModelViewHost, so the editor shown for the retry
                    // condition is chosen from the type of RetryCondition; null leaves it blank.
                    this.OneWayBind(ViewModel, viewModel => viewModel.RetryCondition, view => view.RootCondition.ViewModel)
                        .DisposeWith(cleanUp);

                    this.OneWayBind(this.ViewModel, viewModel => viewModel.ErrorMessage, view => view.ErrorText.Text)
                        .DisposeWith(cleanUp);

                    // The Save button is enabled and disabled by the SaveAndClose command's
                    // CanExecute.
                    this.BindCommand(this.ViewModel, vm => vm.SaveAndClose, v => v.SaveAndCloseButton)
                        .DisposeWith(cleanUp);

                    // Two-way so the view model closes the dialog by setting DialogResult.
                    this.Bind(ViewModel, viewModel => viewModel.DialogResult, view => view.DialogResult)
                        .DisposeWith(cleanUp);
                }
            );
        }
    }
}

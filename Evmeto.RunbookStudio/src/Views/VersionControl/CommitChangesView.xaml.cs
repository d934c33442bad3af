/*
 * Runs the commit dialog. When the window activates, it ties its controls to the view model:
 * buttons to commands, the profile list and selected profile, the summary and description text,
 * the amend flag and the detached-head warning. Each binding is disposed when the window
 * deactivates. The remaining summary characters are shown both as a number and as a colour.
 * DialogResult is bound both ways, so when the window is shown with ShowDialog, setting it from
 * the view model closes the dialog.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using System.Windows;
using System.Windows.Media;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.VersionControl;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    public abstract class CommitChangesViewBase : ReactiveWindow<CommitChangesViewModel>
    {
        protected CommitChangesViewBase()
        {
        }
    }

    /// <summary>
    /// Interaction logic for CommitChangesView.xaml
    /// </summary>
    public partial class CommitChangesView
    {
        public CommitChangesView()
        {
            InitializeComponent();

            this.WhenActivated(cleanUp =>
            {
                // DataContext follows the view model, so bindings declared in the markup resolve
                // against the same object as these code bindings.
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanUp);

                this.BindCommand(ViewModel, vm => vm.AddProfile, v => v.AddProfileButton)
                    .DisposeWith(cleanUp);

                this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.CommitButton)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.Profiles, v => v.ProfileBox.ItemsSource)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.SummaryCharsRemaining, v => v.SummaryCharsRemaining.Text)
                    .DisposeWith(cleanUp);

                // Red at zero remaining or over the limit, orange below 22, green otherwise; e.g. 21
                // left shows orange, 22 shows green.
                this.OneWayBind(ViewModel, vm => vm.SummaryCharsRemaining, v => v.SummaryCharsRemaining.Foreground,
                        x => x <= 0 ? Brushes.Red :
                            x < 22 ? Brushes.Orange : Brushes.Green)
                    .DisposeWith(cleanUp);

                // BooleanToVisibilityHint.None maps true to Visible and false to Collapsed, so the
                // warning takes no layout space when the head is attached.
                this.OneWayBind(ViewModel, vm => vm.IsDetachedHead, v => v.IsDetachedHeadWarning.Visibility, BooleanToVisibilityHint.None, new BooleanToVisibilityTypeConverter())
                    .DisposeWith(cleanUp);

                this.Bind(ViewModel, vm => vm.Profile, v => v.ProfileBox.SelectedItem)
                    .DisposeWith(cleanUp);

                // Shows the view model's validation state for Profile on ProfileBox, so an invalid
                // or missing profile is flagged on the combo box itself.
                this.BindValidation(ViewModel, v => v.ProfileBox, nameof(ViewModel.Profile))
                    .DisposeWith(cleanUp);

                this.Bind(ViewModel, vm => vm.Summary, v => v.SummaryBox.Text)
                    .DisposeWith(cleanUp);

                this.BindValidation(ViewModel, v => v.SummaryBox, nameof(ViewModel.Summary))
                    .DisposeWith(cleanUp);

                this.Bind(ViewModel, vm => vm.Description, v => v.DescriptionBox.Text)
                    .DisposeWith(cleanUp);

                this.Bind(ViewModel, vm => vm.IsAmending, v => v.IsAmendingCheckBox.IsChecked)
                    .DisposeWith(cleanUp);

                // Two-way binding means a value set on the view model reaches Window.DialogResult,
                // which ends a modal dialog.
                this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult)
                    .DisposeWith(cleanUp);
            });
        }
    }
}

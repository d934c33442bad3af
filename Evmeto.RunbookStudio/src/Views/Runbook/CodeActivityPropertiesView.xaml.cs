/*
 * Shows and edits a code activity's properties, tying each control to a view-model member on
 * activation and keeping ViewModel and DataContext pointed at the same object.
 */
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;
using System.Windows;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    /// <summary>
    /// Interaction logic for CodeActivityPropertiesView.xaml
    /// </summary>
    public partial class CodeActivityPropertiesView : ReactiveUserControl<CodeActivityPropertiesViewModel>
    {
        public CodeActivityPropertiesView()
        {
            InitializeComponent();

            // A DataContext of any other type sets ViewModel to null instead of throwing.
            DataContextChanged += (s, e) => ViewModel = e.NewValue as CodeActivityPropertiesViewModel;

            this.WhenActivated((System.Action<System.IDisposable> d) =>
            {
                // Mirrors ViewModel back into DataContext, so assigning either one keeps the XAML
                // bindings and these bindings on one object.
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.BindValidation(ViewModel, v => v.LabelBox, nameof(ViewModel.Name)));
                d(this.OneWayBind(ViewModel, vm => vm.Name, v => v.ActivityName.Text));
                // False gives Collapsed, not Hidden, so an unsupported toggle takes no layout
                // space; the checkpoint toggle below follows the same rule.
                d(this.OneWayBind(ViewModel, vm => vm.IsExceptionHandlingSupported, v => v.ExceptionsToErrorsButton.Visibility, x => x ? Visibility.Visible : Visibility.Collapsed));
                d(this.Bind(ViewModel, vm => vm.Label, v => v.LabelBox.Text));
                d(this.OneWayBind(ViewModel, vm => vm.IsCheckpointSupported, v => v.IsCheckpointButton.Visibility, x => x ? Visibility.Visible : Visibility.Collapsed));
                d(this.OneWayBind(ViewModel, vm => vm.ValidationFailures, v => v.NoticesList.ItemsSource));
                // Inverse flips the mapping: with IsValid false the notices list shows and the
                // empty-notices text on the next line collapses, and the reverse when IsValid is
                // true.
                d(this.OneWayBind(ViewModel, vm => vm.ValidationResult.IsValid, v => v.NoticesList.Visibility, BooleanToVisibilityHint.Inverse, new BooleanToVisibilityTypeConverter()));
                d(this.OneWayBind(ViewModel, vm => vm.ValidationResult.IsValid, v => v.EmptyNoticesText.Visibility, BooleanToVisibilityHint.None, new BooleanToVisibilityTypeConverter()));
                // Two-way: toggling the button writes ExceptionsToErrors, and view-model changes
                // update IsChecked.
                d(this.Bind(ViewModel, vm => vm.ExceptionsToErrors, v => v.ExceptionsToErrorsButton.IsChecked));
                d(this.Bind(ViewModel, vm => vm.IsCheckpoint, v => v.IsCheckpointButton.IsChecked));
                d(this.Bind(ViewModel, vm => vm.StrokeColor, x => x.ColorBox.SelectedColor));
                d(this.Bind(ViewModel, vm => vm.Description, v => v.DescriptionBox.Text));
                d(this.Bind(ViewModel, vm => vm.OutputTypeName, v => v.OutputTypeNameBox.Text));
            });
        }
    }
}

/*
 * Shows an activity's properties and lets the user edit them by binding view-model members to
 * controls each time the view is activated, with every binding handed to the activation disposable
 * so it is released on deactivation. A new DataContext becomes the ViewModel, and the activation
 * block writes the ViewModel back to DataContext, so both stay in step. Optional buttons are shown
 * or collapsed from the view model's support flags. Validation state decides whether the notices
 * list or the empty-notices text is shown.
 */
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;
using System.Reactive;
using System.Windows;
using System.Windows.Controls;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    /// <summary>
    /// Interaction logic for ActivityPropertiesView.xaml
    /// </summary>
    public partial class ActivityPropertiesView : ReactiveUserControl<ActivityPropertiesViewModel>
    {
        public ActivityPropertiesView()
        {
            InitializeComponent();

            // The as-cast sets ViewModel to null when the new DataContext is any other type.
            DataContextChanged += (s, e) => ViewModel = e.NewValue as ActivityPropertiesViewModel;

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

                d(this.BindValidation(ViewModel, v => v.LabelBox, nameof(ActivityPropertiesViewModel.Name)));
                d(this.OneWayBind(ViewModel, vm => vm.Name, v => v.ActivityName.Text));

                d(this.OneWayBind(ViewModel, vm => vm.IsExceptionHandlingSupported, v => v.ExceptionsToErrorsButton.Visibility, x => x ? Visibility.Visible : Visibility.Collapsed));
                d(this.Bind(ViewModel, vm => vm.Label, v => v.LabelBox.Text));

                d(this.OneWayBind(ViewModel, vm => vm.IsCheckpointSupported, v => v.IsCheckpointButton.Visibility, x => x ? Visibility.Visible : Visibility.Collapsed));

                d(this.OneWayBind(ViewModel, vm => vm.ValidationFailures, v => v.NoticesList.ItemsSource));
                // With the Inverse hint the list is visible only when IsValid is false, while the
                // next line shows the empty text only when it is true; for IsValid true the list
                // is collapsed and the text visible, so exactly one of the two appears.
                d(this.OneWayBind(ViewModel, vm => vm.ValidationResult.IsValid, v => v.NoticesList.Visibility, BooleanToVisibilityHint.Inverse, new BooleanToVisibilityTypeConverter()));
                d(this.OneWayBind(ViewModel, vm => vm.ValidationResult.IsValid, v => v.EmptyNoticesText.Visibility, BooleanToVisibilityHint.None, new BooleanToVisibilityTypeConverter()));

                // These two-way bindings write checkbox, colour and text edits back into the view
                // model as well as showing its values.
                d(this.Bind(ViewModel, vm => vm.ExceptionsToErrors, v => v.ExceptionsToErrorsButton.IsChecked));
                d(this.Bind(ViewModel, vm => vm.IsCheckpoint, v => v.IsCheckpointButton.IsChecked));
                d(this.Bind(ViewModel, vm => vm.StrokeColor, x => x.ColorBox.SelectedColor));
                d(this.Bind(ViewModel, vm => vm.Description, v => v.DescriptionBox.Text));
            });
        }
    }
}

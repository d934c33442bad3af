/*
 * Code-behind for the WPF editor of one activity link between runbook activities. The constructor
 * keeps DataContext and ViewModel in step in both directions. While the view is active, it binds
 * the link's type, error flag, label, colour, comment and connection style to toggle buttons, text
 * boxes and a colour picker. It also shows the validation notices. Each binding is handed to the
 * activation callback, so all of them are disposed when the view deactivates.
 */
using System.Windows;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    /// <summary>
    /// Interaction logic for ActivityLinkDesignerView.xaml
    /// </summary>
    public partial class ActivityLinkDesignerView : IViewFor<ActivityLinkDesignerViewModel>
    {
        public ActivityLinkDesignerView()
        {
            InitializeComponent();

            // The `as` cast means a DataContext of any other type sets ViewModel to null rather
            // than throwing.
            this.DataContextChanged += (s, e) => ViewModel = e.NewValue as ActivityLinkDesignerViewModel;
                
            this.WhenActivated(d =>
            {
                // Mirrors ViewModel back into DataContext, so a ViewModel set through IViewFor
                // also reaches the XAML bindings.
                d(this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext));

                // Collapsed rather than Hidden, so the error-link toggle takes no layout space
                // when exception handling is unsupported.
                d(this.OneWayBind(ViewModel, vm => vm.IsExceptionHandlingSupported, v => v.ErrorLink.Visibility, x => x ? Visibility.Visible : Visibility.Collapsed));

                // The two hints are opposite: an invalid result shows the notice list and hides
                // the empty text, and a valid result does the reverse.
                d(this.OneWayBind(ViewModel, vm => vm.ValidationResult.IsValid, v => v.NoticesList.Visibility, BooleanToVisibilityHint.Inverse, new BooleanToVisibilityTypeConverter()));
                d(this.OneWayBind(ViewModel, vm => vm.ValidationResult.IsValid, v => v.EmptyNoticesText.Visibility, BooleanToVisibilityHint.None, new BooleanToVisibilityTypeConverter()));
                d(this.OneWayBind(ViewModel, vm => vm.ValidationFailures, v => v.NoticesList.ItemsSource));

                // Checked means Pipeline. Unchecked, or a null IsChecked, writes Sequence.
                d(this.Bind(ViewModel, vm => vm.LinkType, v => v.LinkTypeButton.IsChecked,
                    linkType => linkType == LinkType.Pipeline, isChecked => isChecked == true ? LinkType.Pipeline : LinkType.Sequence));

                d(this.Bind(ViewModel, vm => vm.IsErrorLink, v => v.ErrorLink.IsChecked));
                
                d(this.Bind(ViewModel, vm => vm.Label, v => v.Label.Text));
                
                d(this.Bind(ViewModel, vm => vm.StrokeColor, v => v.StrokeColor.SelectedColor));

                d(this.Bind(ViewModel, vm => vm.Comment, v => v.Description.Text));

                // Checked maps to Elbow; unchecked or a null IsChecked writes Straight back.
                d(this.Bind(ViewModel, vm => vm.ConnectionType, v => v.LinkStyleButton.IsChecked,
                    connectionType => connectionType == Infragistics.Controls.Charts.DiagramConnectionType.Elbow,
                    isChecked => isChecked == true ? Infragistics.Controls.Charts.DiagramConnectionType.Elbow : Infragistics.Controls.Charts.DiagramConnectionType.Straight));
            });
        }

        /// <summary>
        /// The setter's direct cast throws for any object that is not an
        /// ActivityLinkDesignerViewModel; null passes through.
        /// </summary>
        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = (ActivityLinkDesignerViewModel)value; }
        }

        public ActivityLinkDesignerViewModel ViewModel
        {
            get { return (ActivityLinkDesignerViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        /// <summary>
        /// Registered as a dependency property, so ViewModel can be the target of WPF bindings and
        /// raises WPF change notifications.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(ActivityLinkDesignerViewModel), typeof(ActivityLinkDesignerView));
    }
}

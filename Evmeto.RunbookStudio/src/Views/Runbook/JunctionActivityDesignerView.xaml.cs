/*
 * Code-behind for the junction activity designer panel, which ties its view model to the panel's
 * controls through ReactiveUI bindings. The view model comes in through the DataContext, and once
 * the view is activated it is mirrored back into the DataContext. Label and Description are edited
 * in both directions. Name and the validation result are display-only, and the validity flag
 * decides whether the notices list or the empty-notices text is shown. Every binding is passed to
 * `d`, so each one is disposed when the view deactivates.
 */
using System.Windows;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;
using Evmeto.RunbookStudio.Extensions;
using System.Windows.Controls;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    public partial class JunctionActivityDesignerView : IViewFor<JunctionActivityDesignerViewModel>
    {
        /// <summary>
        /// Registered as a dependency property so WPF bindings and styles can set the view model
        /// like any other control property.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel),
            typeof(JunctionActivityDesignerViewModel),
            typeof(JunctionActivityDesignerView));

        public JunctionActivityDesignerViewModel ViewModel
        {
            get { return (JunctionActivityDesignerViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        /// <summary>
        /// Non-generic member used by ReactiveUI, where null passes through and an object of any
        /// other type makes the cast throw.
        /// </summary>
        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = (JunctionActivityDesignerViewModel)value; }
        }

        public JunctionActivityDesignerView()
        {
            InitializeComponent();

            // A DataContext of any other type turns into null through `as`, which clears ViewModel
            // rather than keeping the old one.
            this.DataContextChanged += (s, e) => ViewModel = e.NewValue as JunctionActivityDesignerViewModel;

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

                d(this.OneWayBind(this.ViewModel,
                                  vm => vm.Name,
                                  v => v.ActivityName.Text));

                d(this.Bind(this.ViewModel,
                            vm => vm.Label,
                            v => v.LabelBox.Text));

                d(this.OneWayBind(this.ViewModel,
                                  vm => vm.ValidationResult,
                                  v => v.LabelBox.ValidationResult));

                d(this.OneWayBind(this.ViewModel,
                                  vm => vm.ValidationFailures,
                                  v => v.NoticesList.ItemsSource));

                // Inverse makes the notices list visible only when IsValid is false, the opposite
                // of EmptyNoticesText below.
                d(this.OneWayBind(this.ViewModel,
                                  vm => vm.ValidationResult.IsValid,
                                  v => v.NoticesList.Visibility,
                                  BooleanToVisibilityHint.Inverse,
                                  new BooleanToVisibilityTypeConverter()));

                d(this.OneWayBind(this.ViewModel,
                                  vm => vm.ValidationResult.IsValid,
                                  v => v.EmptyNoticesText.Visibility,
                                  BooleanToVisibilityHint.None,
                                  new BooleanToVisibilityTypeConverter()));

                d(this.Bind(this.ViewModel,
                            vm => vm.StrokeColor,
                            x => x.StrokeColor.SelectedColor));

                d(this.Bind(this.ViewModel,
                            vm => vm.Description,
                            v => v.Description.Text));

                d(this.BindValidation(ViewModel, v => v.LabelBox, "Name"));
            });
        }
    }
}

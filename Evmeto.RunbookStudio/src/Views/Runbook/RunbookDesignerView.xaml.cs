/*
 * Connects the runbook designer's view model to its controls while the view is active. Name and
 * description edit two-way, the type is shown through a converter, and the validation state
 * chooses between a notices list and an empty-notices text. Every binding is handed to the
 * activation callback, so all are disposed together when the view deactivates.
 */
using System;
using System.Windows;
using Evmeto.RunbookStudio.Controls;
using Evmeto.RunbookStudio.Converters;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    /// <summary>
    /// Interaction logic for RunbookDesignerView.xaml
    /// </summary>
    public partial class RunbookDesignerView : IViewFor<RunbookDesignerViewModel>
    {
        public RunbookDesignerView()
        {
            InitializeComponent();
            // The 'as' cast sets ViewModel to null, rather than throwing, when the DataContext is
            // of another type. Together with the DataContext binding below, setting either
            // property keeps the other in step.
            DataContextChanged += (s, e) => ViewModel = e.NewValue as RunbookDesignerViewModel;

            this.WhenActivated((Action<IDisposable> d) =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.BindValidation(ViewModel, v => v.RunbookName, "Name"));
                d(this.OneWayBind(ViewModel, vm => vm.RunbookType, v => v.RunbookType.Text, null, new RunbookTypeConverter()));
                // IsValid drives both elements with opposite hints, so the notices list and the
                // empty text show under opposite validation states.
                d(this.OneWayBind(ViewModel, vm => vm.ValidationResult.IsValid, v => v.NoticesList.Visibility, BooleanToVisibilityHint.Inverse, new BooleanToVisibilityTypeConverter()));
                d(this.OneWayBind(ViewModel, vm => vm.ValidationResult.IsValid, v => v.EmptyNoticesText.Visibility, BooleanToVisibilityHint.None, new BooleanToVisibilityTypeConverter()));
                d(this.OneWayBind(ViewModel, vm => vm.ValidationFailures, v => v.NoticesList.ItemsSource));

                d(this.Bind(ViewModel, vm => vm.RunbookName, v => v.RunbookName.Text));
                d(this.Bind(ViewModel, vm => vm.Description, v => v.Description.Text));
            });
        }

        public RunbookDesignerViewModel ViewModel
        {
            get => (RunbookDesignerViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }
        /// <summary>
        /// A non-null value of another type fails this cast and throws.
        /// </summary>
        object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (RunbookDesignerViewModel)value; }
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(RunbookDesignerViewModel), typeof(RunbookDesignerView));
    }
}

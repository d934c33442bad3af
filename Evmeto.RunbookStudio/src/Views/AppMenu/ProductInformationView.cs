/*
 * Product information panel that shows the version and build text from ProductInformationViewModel
 * and wires five buttons to its commands for about, copying the version, license information,
 * feedback and diagnostics. ViewModel follows DataContext through the DataContextChanged handler.
 * After activation, the first binding in WhenActivated pushes ViewModel back into DataContext, so
 * the two stay the same object.
 */
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using ReactiveUI;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Evmeto.RunbookStudio.Views.AppMenu
{
    /// <summary>
    /// Interaction logic for ProductInformationView
    /// </summary>
    public partial class ProductInformationView : IViewFor<ProductInformationViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(ProductInformationViewModel), typeof(ProductInformationView));

        public ProductInformationView()
        {
            InitializeComponent();

            this.DataContextChanged += (sender, e) =>
            {
                ViewModel = e.NewValue as ProductInformationViewModel;
            };

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

                // Values flow only from the view model into the Version and Build text blocks,
                // never back.
                d(this.OneWayBind(ViewModel, vm => vm.Version, v => v.Version.Text));
                d(this.OneWayBind(ViewModel, v => v.Build, v => v.Build.Text));
                d(this.BindCommand(ViewModel, vm => vm.About, v => v.AboutButton));
                d(this.BindCommand(ViewModel, vm => vm.CopyVersionToClipboard, v => v.CopyVersionButton));
                d(this.BindCommand(ViewModel, vm => vm.LicenseInformation, v => v.LicenseInformationButton));
                d(this.BindCommand(ViewModel, vm => vm.SendFeedback, v => v.SendFeedbackButton));
                d(this.BindCommand(ViewModel, vm => vm.Diagnostics, v => v.DiagnosticsButton));
            });
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // Hard cast: a value of another type throws InvalidCastException, while null passes
            // through and clears ViewModel.
            set => ViewModel = (ProductInformationViewModel)value;
        }

        public ProductInformationViewModel ViewModel
        {
            get => (ProductInformationViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }
    }
}

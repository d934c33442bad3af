/*
 * Connects an InvocationActivityOutputViewModel to this WPF view through ReactiveUI. The view's
 * DataContext and ViewModel are mirrored, and while the view is active the Browse command drives
 * the browse button and OutputPath is edited in the path text box.
 */
using System.Windows;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    public partial class CommandActivityOutputView : IViewFor<InvocationActivityOutputViewModel>
    {
        public CommandActivityOutputView()
        {
            InitializeComponent();

            // Non-matching DataContext values leave ViewModel null rather than throwing.
            DataContextChanged += (sender, e) => ViewModel = e.NewValue as InvocationActivityOutputViewModel;

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.OneWayBind(ViewModel, vm => vm.Browse, v => v.BrowseButton.Command));
                // Two-way, so typed text updates OutputPath and changes made on the view model
                // side show in the box.
                d(this.Bind(ViewModel, vm => vm.OutputPath, v => v.PathBox.Text));
            });
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // Throws InvalidCastException for a non-null value of another type.
            set => ViewModel = (InvocationActivityOutputViewModel)value;
        }

        public InvocationActivityOutputViewModel ViewModel
        {
            get => (InvocationActivityOutputViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel", typeof(InvocationActivityOutputViewModel), typeof(CommandActivityOutputView));
    }
}

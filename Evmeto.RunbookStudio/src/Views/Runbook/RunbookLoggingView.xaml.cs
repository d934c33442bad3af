namespace Evmeto.RunbookStudio.Views.Runbook
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;

    using Evmeto.RunbookStudio.ViewModels.Runbook;

    using ReactiveUI;

    /// <summary>
    /// A Base for the <see cref="RunbookLoggingView"/>.
    /// </summary>
#if NETCOREAPP
    [ExcludeFromCodeCoverage]
#endif
    public abstract class RunbookLoggingViewBase : ReactiveUserControl<RunbookLoggingViewModel>
    {
    }

    /// <summary>
    /// Interaction logic for RunbookLoggingView.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class RunbookLoggingView : RunbookLoggingViewBase
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="RunbookLoggingView" /> class.
        /// </summary>
        public RunbookLoggingView()
        {
            this.InitializeComponent();

            this.DataContextChanged += (s, e) => this.ViewModel = e.NewValue as RunbookLoggingViewModel;
            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

                d(this.OneWayBind(
                    this.ViewModel,
                    vm => vm.LogActivityTrace,
                    v => v.BasicTracingInfo.Visibility,
                    x => x == Models.LogActivityTrace.Basic ? Visibility.Visible : Visibility.Collapsed));

                d(this.OneWayBind(
                    this.ViewModel,
                    vm => vm.LogActivityTrace,
                    v => v.DetailedTracingInfo.Visibility,
                    x => x == Models.LogActivityTrace.Detailed ? Visibility.Visible : Visibility.Collapsed));

                // this also syncs selectedItem, i.e. assigning the enum value to the ViewModel's LogActivityTrace also selects
                // the respective list item in the view
                d(this.Bind(
                    this.ViewModel,
                    vm => vm.LogActivityTrace,
                    v => v.LogActivityTrace.SelectedItem));

                d(this.Bind(
                    this.ViewModel,
                    vm => vm.LogProgress,
                    v => v.LogProgress.IsChecked));

                d(this.Bind(
                    this.ViewModel,
                    vm => vm.LogVerbose,
                    v => v.LogVerbose.IsChecked));
            });
        }
    }
}

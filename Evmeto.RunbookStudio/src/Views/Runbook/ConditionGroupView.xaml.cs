/*
 * Binds a condition-group editor to its view model while it is active and disposes all these
 * bindings together on deactivation. It also reports the border's height back to the view model as
 * an anchor.
 */
using System.Reactive.Disposables;
using System.Windows;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook;

public partial class ConditionGroupView : ConditionGroupViewBase
{
    public ConditionGroupView()
    {
        InitializeComponent();

        this.WhenActivated(cleanUp =>
        {
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(cleanUp);

            this.OneWayBind(ViewModel, vm => vm.Conditions, v => v.ConditionsList.ItemsSource)
                .DisposeWith(cleanUp);

            this.BindCommand(ViewModel, viewModel => viewModel.AddCondition, view => view.AddConditionButton)
                .DisposeWith(cleanUp);

            this.BindCommand(ViewModel, viewModel => viewModel.AddGroup, view => view.AddGroupButton)
                .DisposeWith(cleanUp);

            // Depth picks an application resource by name, so depth 2 loads
            // ConditionBackgroundBrush2. FindResource throws when that resource is missing.
            this.OneWayBind(ViewModel, viewModel => viewModel.Depth, view => view.Background, x => (System.Windows.Media.Brush)Application.Current.FindResource($"ConditionBackgroundBrush{x}"))
                .DisposeWith(cleanUp);
            this.Bind(ViewModel, viewModel => viewModel.LogicalOperator, view => view.GroupTypeBox.GroupType)
                        .DisposeWith(cleanUp);
        });
    }

    private void Border_OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Half the new height, so a 60-unit border gives an anchor of 30.
        ViewModel.Anchor = e.NewSize.Height / 2;
    }
}

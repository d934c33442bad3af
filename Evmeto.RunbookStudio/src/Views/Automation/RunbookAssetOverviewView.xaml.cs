/*
 * Shows a read-only summary of one runbook: its name, resource group, account, subscription,
 * location, status, type, last change and tags. ViewModel and DataContext are kept in step both
 * ways, so a parent can set either one. Every binding is made on activation and disposed on
 * deactivation.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using Evmeto.RunbookStudio.Converters;
using Evmeto.RunbookStudio.ViewModels.SharedResources;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Views.Automation
{
    public partial class RunbookAssetOverviewView : ReactiveUserControl<RunbookAssetOverviewViewModel>
    {
        public RunbookAssetOverviewView()
        {
            InitializeComponent();

            // The as cast yields null for any DataContext that is not a
            // RunbookAssetOverviewViewModel, which clears ViewModel.
            DataContextChanged += (s, e) =>
            {
                ViewModel = e.NewValue as RunbookAssetOverviewViewModel;
            };

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.OneWayBind(ViewModel, vm => vm.RunbookName, v => v.NameTextBlock.Text));
                d(this.OneWayBind(ViewModel, vm => vm.ResourceGroupName, v => v.ResourceGroupTextBlock.Text));
                d(this.OneWayBind(ViewModel, vm => vm.AutomationAccountName, v => v.AccountTextBlock.Text));
                d(this.OneWayBind(ViewModel, vm => vm.SubscriptionName, v => v.SubscriptionTextBlock.Text));
                d(this.OneWayBind(ViewModel, vm => vm.Location, v => v.LocationTextBlock.Text));
                d(this.OneWayBind(ViewModel, vm => vm.RunbookStatus, v => v.StatusTextBlock.Text));
                d(this.OneWayBind(ViewModel, vm => vm.RunbookType, v => v.RunbookTypeTextBlock.Text));
                // The same RunbookType value drives both the type label above and this icon,
                // through the converter.
                d(this.OneWayBind(ViewModel, vm => vm.RunbookType, v => v.RunbookTypeImage.Source, new RunbookTypeConverter()));
                d(this.OneWayBind(ViewModel, vm => vm.LastModified, v => v.LastModifiedTextBlock.Text));
                d(this.OneWayBind(ViewModel, vm => vm.Tags, v => v.TagsList.ItemsSource));
                // Tag panel visibility follows HasTags, not the Tags list itself.
                d(this.OneWayBind(ViewModel, vm => vm.HasTags, v => v.TagsPanel.Visibility, new BooleanToVisibilityTypeConverter()));
            });

        }
    }
}

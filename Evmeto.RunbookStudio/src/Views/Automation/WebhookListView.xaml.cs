/*
 * Shows a list of webhooks and routes user actions to the selected webhook's commands. The view
 * model arrives through DataContext, which is copied into the ViewModel dependency property. Once
 * the view activates, ViewModel is pushed back into DataContext, Webhooks fills the list, the
 * selection is bound both ways and the new-webhook button is wired. Double-click and Enter run the
 * selected item's Update command, and Delete runs its Delete command.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ReactiveUI;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using Evmeto.RunbookStudio.ViewModels.SharedResources;

namespace Evmeto.RunbookStudio.Views.Automation
{
    public partial class WebhookListView : UserControl, IViewFor<IWebhookListViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(IWebhookListViewModel), typeof(WebhookListView));

        public WebhookListView()
        {
            InitializeComponent();

            // A DataContext that is not an IWebhookListViewModel sets ViewModel to null rather
            // than throwing.
            DataContextChanged += (sender, e) => ViewModel = e.NewValue as IWebhookListViewModel;

            // Every binding made here is added to disposables, so it is released when the view
            // deactivates and rebuilt on the next activation.
            this.WhenActivated(disposables =>
            {
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Webhooks, v => v.WebhookList.ItemsSource)
                    .DisposeWith(disposables);

                // Two-way, so the mouse and key handlers below read the row the user picked from
                // ViewModel.SelectedItem.
                this.Bind(ViewModel, vm => vm.SelectedItem, v => v.WebhookList.SelectedItem)
                    .DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.CreateWebhook, v => v.NewWebhookButton)
                    .DisposeWith(disposables);
            });
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (IWebhookListViewModel)value;
        }

        public IWebhookListViewModel ViewModel
        {
            get => (IWebhookListViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        private void WebhookList_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var viewModel = ViewModel.SelectedItem;
            if (viewModel != null)
            {
                // Observable.Return emits a single value, so InvokeCommand runs Update once, and
                // only if the command can execute at that moment.
                Observable.Return(Unit.Default).InvokeCommand(viewModel, x => x.Update);
            }
        }

        private void WebhookList_OnKeyDown(object sender, KeyEventArgs e)
        {
            var viewModel = ViewModel.SelectedItem;
            if (viewModel == null) return;

            // Keys other than Return and Delete do nothing.
            switch (e.Key)
            {
                case Key.Return:
                    Observable.Return(Unit.Default).InvokeCommand(viewModel, x => x.Update);
                    break;
                case Key.Delete:
                    Observable.Return(Unit.Default).InvokeCommand(viewModel, x => x.Delete);
                    break;
            }
        }
    }
}

/*
 * Tag editor window: the tag list, the selected tag, the new name and value text boxes and the
 * dialog result are bound to the view model, with save and discard commands on two buttons. Focus
 * moves to the new name box shortly after activation, and focusing that box clears the list
 * selection.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;

using Evmeto.RunbookStudio.ViewModels.Automation;

using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Automation
{
    /// <summary>
    /// Closes the generic ReactiveWindow type so the XAML partial class can name a non-generic
    /// base.
    /// </summary>
    public abstract class RunbookTagsViewBase : ReactiveWindow<RunbookTagsViewModel>
    {
    }

    /// <summary>
    /// Interaction logic for RunbookTagsView.xaml
    /// </summary>
    public partial class RunbookTagsView
    {
        public RunbookTagsView()
        {
            InitializeComponent();

            this.WhenActivated(cleanUp =>
            {
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanUp);

                this.Bind(ViewModel, vm => vm.SelectedItem, v => v.RunbookTagsList.SelectedItem)
                    .DisposeWith(cleanUp);

                this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.OkButton)
                    .DisposeWith(cleanUp);

                this.BindCommand(ViewModel, vm => vm.DiscardAllChanges, v => v.DiscardAllChanges)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.Tags, v => v.RunbookTagsList.ItemsSource)
                    .DisposeWith(cleanUp);

                this.Bind(ViewModel, vm => vm.NewTagName, v => v.NewNameTextBox.Text)
                    .DisposeWith(cleanUp);

                this.Bind(ViewModel, vm => vm.NewTagValue, v => v.NewValueTextBox.Text)
                    .DisposeWith(cleanUp);

                // The two-way binding lets the view model set DialogResult, which closes a window
                // shown as a dialog.
                this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult)
                    .DisposeWith(cleanUp);

                // WhenAnyValue emits the current selection at once, so after 100 ms without a
                // newer value, focus goes to the new name box. Take(1) ends the subscription after
                // that single focus move.
                this.WhenAnyValue(x => x.ViewModel.SelectedItem)
                    .Throttle(TimeSpan.FromMilliseconds(100), RxApp.MainThreadScheduler)
                    .Take(1)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(_ => FocusManager.SetFocusedElement(this, NewNameTextBox))
                    .DisposeWith(cleanUp);
            });
        }

        private void NewNameTextBox_OnGotFocus(object sender, RoutedEventArgs e)
        {
            // Focus can arrive before a view model is assigned.
            if (ViewModel == null)
            {
                return;
            }

            // Clears the list selection so no tag stays selected while a new one is typed.
            ViewModel.SelectedItem = null;
        }
    }
}

/*
 * Shows a tag's name and value in a read-only panel that swaps to an edit panel with text boxes
 * while the view model's IsEditing is true. Mouse enter turns editing on. Mouse leave keeps it on
 * only while the tag is selected, has errors or is being added. Focusing either text box marks the
 * tag selected. When IsAdding turns true, keyboard focus moves to the name box.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.ViewModels.Automation;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Automation
{
    /// <summary>
    /// Interaction logic for RunbookTagView.xaml
    /// </summary>
    public partial class RunbookTagView : ReactiveUserControl<RunbookTagViewModel>
    {
        public RunbookTagView()
        {
            InitializeComponent();

            this.WhenActivated(cleanUp =>
            {
                // WhereTrue passes only true values, so focus moves when adding starts, not when
                // it ends.
                this.WhenAnyValue(x => x.ViewModel.IsAdding)
                    .WhereTrue()
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Do(_ =>
                    {
                        // ObserveOn above puts this on the main thread, where WPF focus and caret
                        // changes must happen.
                        Keyboard.Focus(EditNameTextBox);
                        // Moves the caret past any existing name text.
                        EditNameTextBox.CaretIndex = int.MaxValue;
                    })
                    .Subscribe()
                    .DisposeWith(cleanUp);

                this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext).DisposeWith(cleanUp);
                this.BindCommand(ViewModel, vm => vm.DiscardTag, v => v.DiscardButton).DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.Name, v => v.NameTextBlock.Text).DisposeWith(cleanUp);
                this.OneWayBind(ViewModel, vm => vm.Value, v => v.ValueTextBlock.Text).DisposeWith(cleanUp);

                // DisplayPanel and EditPanel use opposite hints on the same flag, so exactly one
                // of them is visible.
                this.OneWayBind(ViewModel, vm => vm.IsEditing, v => v.DisplayPanel.Visibility, BooleanToVisibilityHint.Inverse, new BooleanToVisibilityTypeConverter());
                this.OneWayBind(ViewModel, vm => vm.IsEditing, v => v.EditPanel.Visibility, BooleanToVisibilityHint.None, new BooleanToVisibilityTypeConverter());

                // Two-way, so typing updates Name, which the one-way binding also shows in
                // NameTextBlock.
                this.Bind(ViewModel, vm => vm.Name, v => v.EditNameTextBox.Text).DisposeWith(cleanUp);
                this.Bind(ViewModel, vm => vm.Value, v => v.EditValueTextBox.Text).DisposeWith(cleanUp);
            });
        }

        /// <summary>
        /// Hovering always opens the editor.
        /// </summary>
        private void RunbookTagView_OnMouseEnter(object sender, MouseEventArgs e)
        {
            ViewModel.IsEditing = true;
        }

        private void RunbookTagView_OnMouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving closes the editor only if nothing holds it open; for example, a tag with
            // validation errors stays in edit mode after the mouse leaves.
            ViewModel.IsEditing = ViewModel.IsSelected || ViewModel.HasErrors || ViewModel.IsAdding;
        }

        private void RunbookTagView_OnGotFocus(object sender, RoutedEventArgs e)
        {

        }

        private void EditNameTextBox_OnGotFocus(object sender, RoutedEventArgs e)
        {
            // Marking the tag selected keeps the edit panel open once the mouse leaves.
            ViewModel.IsSelected = true;
        }

        private void EditValueTextBox_OnGotFocus(object sender, RoutedEventArgs e)
        {
            ViewModel.IsSelected = true;
        }
    }
}

/*
 * Code-behind for the activity link condition editor. It keeps the view's ViewModel and
 * DataContext in step. While the view is active, it binds the condition commands, the expression
 * text box, the apply toggle and the context menu's open mode to the view model. The view model
 * fills the context menu when the menu opens empty.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Controls.Menus;
using ReactiveUI;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    /// <summary>
    /// Interaction logic for ActivityLinkConditionView.xaml
    /// </summary>
    public partial class ActivityLinkConditionView
    {
        public ActivityLinkConditionView()
        {
            InitializeComponent();

            // A DataContext that is not an ActivityLinkConditionViewModel sets ViewModel to null
            // rather than throwing.
            this.DataContextChanged += (s, e) => ViewModel = e.NewValue as ActivityLinkConditionViewModel;

            this.WhenActivated(cleanUp =>
            {
                // Mirrors ViewModel back into DataContext so XAML bindings and ReactiveUI bindings
                // see the same object; every binding here is disposed when the view deactivates.
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanUp);

                this.BindCommand(ViewModel, viewModel => viewModel.ShowConditionEditor, view => view.ShowEditorButton)
                    .DisposeWith(cleanUp);

                this.BindCommand(ViewModel, viewModel => viewModel.Reset, view => view.ResetButton)
                    .DisposeWith(cleanUp);

                // Left click opens the menu only while the condition is enabled; otherwise the
                // menu does not open at all.
                this.OneWayBind(ViewModel, viewModel => viewModel.IsConditionEnabled,
                        view => view.ContextMenuManager.OpenMode, x => x ? OpenMode.LeftClick : OpenMode.None)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, viewModel => viewModel.IsConditionEnabled, 
                        view => view.ExpressionText.IsEnabled)
                    .DisposeWith(cleanUp);

                // A graphical condition makes the text read-only, while the two-way binding below
                // still carries the view model's expression into it.
                this.OneWayBind(ViewModel, viewModel => viewModel.IsGraphicalCondition, 
                        view => view.ExpressionText.IsReadOnly)
                    .DisposeWith(cleanUp);

                this.Bind(ViewModel, viewModel => viewModel.PowerShellExpression, 
                        view => view.ExpressionText.Text)
                    .DisposeWith(cleanUp);

                // Two-way: toggling the button switches the condition on or off, which also
                // changes the menu open mode and the text box enabling above.
                this.Bind(ViewModel, viewModel => viewModel.IsConditionEnabled,
                        view => view.ApplyConditionButton.IsChecked)
                    .DisposeWith(cleanUp);
            });
        }

        private void XamContextMenu_OnOpening(object sender, OpeningEventArgs e)
        {
            var contextMenu = sender as XamContextMenu;
            // Items are requested only when the menu is empty, so the view model fills it on first
            // opening and later openings reuse those items.
            if (contextMenu != null && !contextMenu.HasItems)
            {
                ViewModel.UpdateContextMenu(contextMenu);
            }
        }
    }
}

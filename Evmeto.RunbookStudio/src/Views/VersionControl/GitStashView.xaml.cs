/*
 * Shows one git stash entry: its message and the menu items that apply, pop or drop it. Bindings
 * are made on activation and released through the cleanup disposable.
 */
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;
using System.Reactive.Disposables;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Interaction logic for GitStashView.xaml
    /// </summary>
    public partial class GitStashView : ReactiveUserControl<GitStashViewModel>
    {
        public GitStashView()
        {
            InitializeComponent();

            this.WhenActivated((CompositeDisposable cleanup) =>
            {
                // Mirrors ViewModel into DataContext so that XAML bindings resolve against the
                // same object.
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanup);

                // The stash message fills NameText, one way, so edits to the text never reach the
                // view model.
                this.OneWayBind(ViewModel, vm => vm.Message, v => v.NameText.Text)
                    .DisposeWith(cleanup);

                // Each BindCommand invokes its command when the menu item is clicked, and enables
                // the item only while the command can execute.
                this.BindCommand(ViewModel, vm => vm.Apply, v => v.ApplyMenuItem)
                    .DisposeWith(cleanup);

                this.BindCommand(ViewModel, vm => vm.Pop, v => v.PopMenuItem)
                    .DisposeWith(cleanup);

                this.BindCommand(ViewModel, vm => vm.Drop, v => v.DropMenuItem)
                    .DisposeWith(cleanup);
            });
        }
    }
}

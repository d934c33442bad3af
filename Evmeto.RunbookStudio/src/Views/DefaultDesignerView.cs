/*
 * Binds the default designer view model into DataContext while the view is active, so XAML
 * bindings resolve against it. The binding is disposed on deactivation.
 */
using ReactiveUI;
using System.Reactive.Disposables;
using Evmeto.RunbookStudio.ViewModels;

namespace Evmeto.RunbookStudio.Views
{
    public partial class DefaultDesignerView : ReactiveUserControl<DefaultDesignerViewModel>
    {
        public DefaultDesignerView()
        {
            InitializeComponent();

            this.WhenActivated(cleanUp =>
            {
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanUp);
            });
        }
    }
}

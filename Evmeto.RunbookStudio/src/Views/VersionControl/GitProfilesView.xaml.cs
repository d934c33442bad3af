/*
 * Code-behind for the Git profiles list. While the view is active, it wires the view model's
 * Profiles into the list, keeps the list's selection two-way bound to SelectedItem, binds
 * AddButton to the Add command, and scrolls whichever item becomes selected into view. Every
 * subscription is tied to cleanUp, so all of them end on deactivation.
 */
using System;
using System.Reactive.Disposables;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Interaction logic for GitProfilesView.xaml
    /// </summary>
    public partial class GitProfilesView
    {
        public GitProfilesView()
        {
            InitializeComponent();
           
            this.WhenActivated(cleanUp =>
            {
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanUp);

                // WhereNotNull drops cleared selections, so only a real profile is scrolled into
                // view, including one selected from the view model side.
                this.WhenAnyValue(x => x.ViewModel.SelectedItem)
                    .WhereNotNull()
                    .Subscribe(x => ProfilesList.ScrollIntoView(x))
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.Profiles, v => v.ProfilesList.ItemsSource)
                    .DisposeWith(cleanUp);

                this.Bind(ViewModel, vm => vm.SelectedItem, v => v.ProfilesList.SelectedItem)
                    .DisposeWith(cleanUp);

                this.BindCommand(ViewModel, vm => vm.Add, view => view.AddButton).DisposeWith(cleanUp);
            });
        }
    }
}

/*
 * Shows one commit's details by binding its view model's messages, id, committer, email, date,
 * change list and per-kind change counts onto named XAML elements. All bindings are created when
 * the view activates and are added to the cleanUp collection, so they are disposed together on
 * deactivation. The view model is also pushed into DataContext, so plain XAML bindings see the
 * same object as these code bindings.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Interaction logic for GitCommitDetailsView.xaml
    /// </summary>
    public partial class GitCommitDetailsView : ReactiveUserControl<GitCommitDetailsViewModel>
    {
        public GitCommitDetailsView()
        {
            // InitializeComponent creates the named elements (ShortMessageText, ChangesList, the
            // count panels and others) that the bindings below target, so it must run first.
            InitializeComponent();

            // The block runs on each activation, and everything added to cleanUp is disposed on
            // deactivation, so reactivating the view does not stack duplicate bindings.
            this.WhenActivated(cleanUp =>
            {
                // Set the view model to the DataContext
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.ShortMessage, v => v.ShortMessageText.Text)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.Message, v => v.MessageText.Text)
                    .DisposeWith(cleanUp);

                // Message also drives visibility: an empty message collapses MessageText so no
                // blank area is left, e.g. "" gives Collapsed while "Fix build" gives Visible.
                this.OneWayBind(ViewModel, vm => vm.Message, v => v.MessageText.Visibility, x =>
                    x.Length == 0 ? Visibility.Collapsed : Visibility.Visible)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.CommitId, v => v.CommitId.Text)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.CommittedBy, v => v.CommittedByText.Text)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.CommitterEmail, v => v.EmailText.Text)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.CommitedOn, v => v.CommitedOnText.Text)
                    .DisposeWith(cleanUp);

                // ChangesList shows the view model's Changes collection directly as its
                // ItemsSource.
                this.OneWayBind(ViewModel, vm => vm.Changes, v => v.ChangesList.ItemsSource)
                    .DisposeWith(cleanUp);

                // The counts are integers, so ReactiveUI's default converter turns them into text
                // for each TextBlock.
                this.OneWayBind(ViewModel, vm => vm.AddedCount, v => v.AddedCount.Text)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.ModifiedCount, v => v.ModifiedCount.Text)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.RenamedCount, v => v.RenamedCount.Text)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.RemovedCount, v => v.RemovedCount.Text)
                    .DisposeWith(cleanUp);

                // Each kind's panel is collapsed when its count is zero, e.g. AddedCount 3 shows
                // AddedPanel and RemovedCount 0 removes RemovedPanel from the layout, so only
                // kinds that have changes appear.
                this.OneWayBind(ViewModel, vm => vm.AddedCount, v => v.AddedPanel.Visibility,
                    x => x == 0 ? Visibility.Collapsed : Visibility.Visible)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.ModifiedCount, v => v.ModifiedPanel.Visibility,
                    x => x == 0 ? Visibility.Collapsed : Visibility.Visible)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.RenamedCount, v => v.RenamedPanel.Visibility,
                    x => x == 0 ? Visibility.Collapsed : Visibility.Visible)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.RemovedCount, v => v.RemovedPanel.Visibility,
                    x => x == 0 ? Visibility.Collapsed : Visibility.Visible)
                    .DisposeWith(cleanUp);
            });

        }
    }
}

/*
 * A WPF view for one changed file in a Git change list, bound to a GitChangeEntryViewModel while
 * active. It shows the path, renders ChangeStatus through one shared GitChangeKindConverter as
 * both label text and foreground colour, and wires the Open, OpenLocation and CopyPath commands to
 * controls. Every binding is disposed through cleanUp on deactivation.
 */
using System.Reactive.Disposables;
using Evmeto.RunbookStudio.Converters;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Interaction logic for GitChangeEntryView.xaml
    /// </summary>
    public partial class GitChangeEntryView
    {
        /// <summary>
        /// Static, so all entry views share one converter instance for both ChangeStatus bindings
        /// below.
        /// </summary>
        private static readonly GitChangeKindConverter ChangeKindConverter = new GitChangeKindConverter();

        /// <summary>
        /// Initializes a new instance of the <see cref="GitChangeEntryView"/> class.
        /// </summary>
        public GitChangeEntryView()
        {
            InitializeComponent();

            this.WhenActivated(cleanUp =>
            {
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.Path, v => v.PathText.Text)
                    .DisposeWith(cleanUp);

                // ChangeStatus is bound twice with the same converter, first to Text and then to
                // the Foreground brush, so the converter is asked for a different target type each
                // time.
                this
                    .OneWayBind(ViewModel, vm => vm.ChangeStatus, v => v.FileStatusText.Text, ChangeKindConverter)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.ChangeStatus, v => v.FileStatusText.Foreground, ChangeKindConverter)
                    .DisposeWith(cleanUp);

                this.BindCommand(ViewModel, vm => vm.Open, v => v.OpenMenuItem)
                        .DisposeWith(cleanUp);

                // Here the controls share their commands' names, unlike OpenMenuItem for Open.
                this.BindCommand(ViewModel, vm => vm.OpenLocation, v => v.OpenLocation)
                    .DisposeWith(cleanUp);

                this.BindCommand(ViewModel, vm => vm.CopyPath, v => v.CopyPath)
                    .DisposeWith(cleanUp);
            });
        }
    }
}

/*
 * A WPF view for one Git repository entry. It implements IViewFor itself on a plain UserControl
 * and keeps ViewModel in a dependency property. ViewModel and DataContext are synced in both
 * directions: an outside DataContext change sets ViewModel, and the activation binding pushes
 * ViewModel back into DataContext. On activation it wires the open, pin, remove and path commands,
 * binds the pin toggle both ways and shows the name, the path and the last-opened time.
 */
using ReactiveUI;
using System;
using System.Globalization;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

using Evmeto.RunbookStudio.ViewModels.VersionControl;
using Evmeto.RunbookStudio.VersionControl;


using Infragistics.Controls.Menus;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Interaction logic for GitRepositoryView.xaml
    /// </summary>
    public partial class GitRepositoryView : UserControl, IViewFor<GitRepositoryViewModel>
    {
        /// <summary>
        /// A dependency property, so that WhenAnyValue sees changes to the view model.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(GitRepositoryViewModel), typeof(GitRepositoryView));

        public GitRepositoryView()
        {
            InitializeComponent();

            // The as-cast means any DataContext that is not a GitRepositoryViewModel sets
            // ViewModel to null.
            DataContextChanged += (s, e) => ViewModel = e.NewValue as GitRepositoryViewModel;
            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.BindCommand(ViewModel, vm => vm.CopyPathToClipboard, v => v.CopyToClipboardMenuItem));
                d(this.BindCommand(ViewModel, vm => vm.Open, v => v.OpenMenuItem));
                // Open is bound to both the menu item and the button.
                d(this.BindCommand(ViewModel, vm => vm.Open, v => v.OpenButton));
                d(this.BindCommand(ViewModel, vm => vm.OpenFileLocation, v => v.OpenLocationMenuItem));
                d(this.BindCommand(ViewModel, vm => vm.Remove, v => v.RemoveMenuItem));
                d(this.BindCommand(ViewModel, vm => vm.Pin, v => v.PinMenuItem));
                d(this.BindCommand(ViewModel, vm => vm.Unpin, v => v.UnpinMenuItem));
                d(this.BindCommand(ViewModel, vm => vm.RemoveUnpinned, v => v.RemoveUnpinnedMenuItem));

                // Two-way binding: toggling PinButton writes IsPinned back to the view model.
                d(this.Bind(ViewModel,
                            vm => vm.IsPinned,
                            v => v.PinButton.IsChecked));

                d(this.OneWayBind(ViewModel, vm => vm.Name, v => v.NameText.Text));
                d(this.OneWayBind(ViewModel, vm => vm.Path, v => v.PathText.Text));
                // A null LastOpened shows no text. The format uses a 12-hour clock with no leading
                // zero plus an AM/PM marker, for example "9:05 PM" after the date, and the same in
                // every culture.
                d(this.OneWayBind(ViewModel, vm => vm.LastOpened, v => v.LastOpenedText.Text, x => x?.ToString("yyyy-MM-dd h:mm tt", CultureInfo.InvariantCulture)));
            });
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // A value of any other type throws InvalidCastException here.
            set => ViewModel = (GitRepositoryViewModel)value;
        }

        public GitRepositoryViewModel ViewModel
        {
            get => (GitRepositoryViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        /// <summary>
        /// The menu item raises Click on OpenButton, so it runs the Open command through the
        /// button's binding.
        /// </summary>
        private void XamMenuItem_OnClick(object sender, EventArgs e)
        {
            OpenButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }
    }
}

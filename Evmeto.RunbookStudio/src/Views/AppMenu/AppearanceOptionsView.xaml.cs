/*
 * Lets the user set the activity stroke colour and the theme on an options page. Both values are
 * bound two-way, so the view model changes as the user picks, and view model changes show up in
 * the controls.
 */
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using ReactiveUI;
using System.Windows;
using System.Windows.Controls;

namespace Evmeto.RunbookStudio.Views.AppMenu
{
    /// <summary>
    /// Interaction logic for AppearanceOptionsView.xaml
    /// </summary>
    public partial class AppearanceOptionsView : UserControl, IViewFor<AppearanceOptionsViewModel>
    {
        /// <summary>
        /// This dependency property holds the view model so WPF change notification reaches
        /// WhenAnyValue and the bindings.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ViewModelProperty =
            System.Windows.DependencyProperty.Register(nameof(ViewModel), typeof(AppearanceOptionsViewModel), typeof(AppearanceOptionsView));

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // A value of any other type makes this cast throw InvalidCastException.
            set { ViewModel = (AppearanceOptionsViewModel)value; }
        }

        public AppearanceOptionsViewModel ViewModel
        {
            get { return (AppearanceOptionsViewModel)GetValue(ViewModelProperty); }

            set { SetValue(ViewModelProperty, value); }
        }
        
        public AppearanceOptionsView()
        {
            InitializeComponent();
            this.WhenActivated(d =>
            {
                // Keeping DataContext equal to ViewModel lets the XAML bindings resolve against
                // the same object.
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.Bind(ViewModel, vm => vm.ActivityStrokeColor, v => v.ActivityStrokeColor.SelectedColor));

                // SelectedValue is typed as object, so the value written to Theme depends on how
                // the ComboBox's items and value path are set up.
                d(this.Bind(ViewModel, vm => vm.Theme, v => v.ThemeComboBox.SelectedValue));
            });
        }
    }
}

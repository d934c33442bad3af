/*
 * Code-behind for a dialog that creates or edits a variable asset. The constructor sets up
 * ReactiveUI bindings that run each time the view is activated. Those bindings tie the name,
 * description, encryption flag, value and data type controls to the view model. The dialog's
 * title, its result, its OK command and which fields can be edited come from the view model's
 * Variable and DialogResult values. The data type combo box holds display strings, and two static
 * converters turn those strings into CLR types and back.
 */
namespace Evmeto.RunbookStudio.Views.Automation
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Evmeto.RunbookStudio.Common.Extensions;
    using Evmeto.RunbookStudio.Extensions;
    using Evmeto.RunbookStudio.ViewModels.Automation;
    using ReactiveUI;

    /// <summary>
    /// Interaction logic for AddOrUpdateVariableAssetView.xaml
    /// </summary>
    public partial class AddOrUpdateVariableAssetView : IViewFor<AddOrUpdateVariableAssetViewModel>
    {
        /// <summary>
        /// Backing store for ViewModel, so the value lives in the WPF property system and both
        /// ViewModel accessors read and write through GetValue/SetValue.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(
                "ViewModel",
                typeof(AddOrUpdateVariableAssetViewModel),
                typeof(AddOrUpdateVariableAssetView));

        #region IViewFor Implementation

        /// <summary>
        /// Gets or sets the base view model.
        /// </summary>
        object IViewFor.ViewModel
        {
            get
            {
                return ViewModel;
            }

            set
            {
                // The cast throws InvalidCastException for any non-null object that is not an
                // AddOrUpdateVariableAssetViewModel.
                ViewModel = (AddOrUpdateVariableAssetViewModel)value;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="AddOrUpdateVariableAssetViewModel"/> view model.
        /// </summary>
        public AddOrUpdateVariableAssetViewModel ViewModel
        {
            get
            {
                return (AddOrUpdateVariableAssetViewModel)GetValue(ViewModelProperty);
            }

            set
            {
                SetValue(ViewModelProperty, value);
            }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="AddOrUpdateVariableAssetView"/> class.
        /// </summary>
        public AddOrUpdateVariableAssetView()
        {
            InitializeComponent();

            // Each binding is handed to d so it is disposed when the view deactivates and rebuilt
            // on the next activation.
            this.WhenActivated(d =>
            {
                // Keeps DataContext pointing at the current ViewModel whenever it is replaced, so
                // XAML bindings resolve against the same object.
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

                // A null Variable means a new asset is being created, which selects the title
                // text.
                d(this.OneWayBind(ViewModel, vm => vm.Variable, v => v.Title, x => x == null ? "New Variable" : "Edit Variable"));

                d(this.BindValidation(ViewModel, vm => vm.VariableName, v => v.VariableName));
                d(this.BindValidation(ViewModel, vm => vm.Description, v => v.Description));
                d(this.BindValidation(ViewModel, vm => vm.Value, v => v.Value));

                d(this.Bind(ViewModel, vm => vm.VariableName, v => v.VariableName.Text));
                d(this.Bind(ViewModel, vm => vm.Description, v => v.Description.Text));
                d(this.Bind(ViewModel, vm => vm.IsEncrypted, v => v.IsEncrypted.IsChecked));
                d(this.Bind(ViewModel, vm => vm.Value, v => v.Value.Text));

                // Use converters to get the type on the viewmodel as a string
                d(this.Bind(ViewModel, vm => vm.DataType, v => v.DataType.SelectedItem, TypeToString, StringToType));

                d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));

                // The name and encryption flag can be edited only when creating, so once an
                // existing variable is loaded both controls are disabled.
                d(this.OneWayBind(ViewModel, vm => vm.Variable, v => v.VariableName.IsEnabled, x => x == null));
                d(this.OneWayBind(ViewModel, vm => vm.Variable, v => v.IsEncrypted.IsEnabled, x => x == null));

                // The Ok button runs SaveAndClose; any DialogResult the view model then sets
                // reaches the view through the binding above.
                d(this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.Ok));
            });
        }

        /// <summary>
        /// Types collapse to four labels: a type that passes IsNumericType becomes "Integer",
        /// DateTime and bool get their own labels, null becomes "Not specified", and any other type
        /// falls through to "String".
        /// </summary>
        private static object TypeToString(Type type)
        {
            if (type == null)
            {
                return "Not specified";
            }

            if (type.IsNumericType())
            {
                return "Integer";
            }
            else if (type == typeof(DateTime))
            {
                return "DateTime";
            }
            else if (type == typeof(bool))
            {
                return "Boolean";
            }

            return "String";
        }

        /// <summary>
        /// Reverses TypeToString, but "Integer" always yields long, so a numeric type other than
        /// long comes back as long after a round trip. A null selection or an unknown label returns
        /// null, the same as "Not specified".
        /// </summary>
        private static Type StringToType(object value)
        {
            switch (value?.ToString())
            {
                case "Not specified":
                    return null;

                case "String":
                    return typeof(string);

                case "Boolean":
                    return typeof(bool);

                case "DateTime":
                    return typeof(DateTime);

                case "Integer":
                    return typeof(long);

                default:
                    return null;
            }
        }
    }
}

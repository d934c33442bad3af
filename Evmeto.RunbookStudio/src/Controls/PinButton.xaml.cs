using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

namespace Evmeto.RunbookStudio.Controls
{
    /// <summary>
    /// Interaction logic for PinButton.xaml
    /// </summary>
    public partial class PinButton : UserControl
    {
        public PinButton()
        {
            this.InitializeComponent();
            // DataContext is set on the inner grid, not on the control, so template bindings
            // resolve against this control while bindings a consumer sets on PinButton still use
            // the inherited DataContext.
            this.LayoutRoot.DataContext = this;
        }

        #region Commmand

        /// <summary>
        /// Identified the Command dependancy property
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(PinButton), new PropertyMetadata(null, CommandPropertyChanged));

        /// <summary>
        /// Command property.
        /// </summary>
        public ICommand Command
        {
            get
            {
                return (ICommand)GetValue(CommandProperty);
            }

            set
            {
                SetValue(CommandProperty, value);
            }
        }

        /// <summary>
        /// Propagates the updated Command value to the relevant control within the user control
        /// </summary>
        /// <param name="dependencyObject"></param>
        /// <param name="args"></param>
        private static void CommandPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            // The callback is static metadata shared by every instance. This guard skips any
            // object that is not a PinButton.
            PinButton button = dependencyObject as PinButton;
            if (button == null)
            {
                return;
            }

            // Clicks reach PART_OuterButton, so the command must live there. A value that is not
            // an ICommand arrives as null. The callback runs only on change, so the default null
            // is never pushed; the inner default is null as well.
            button.PART_OuterButton.Command = args.NewValue as ICommand;
        }
        #endregion

        #region CommandParameter

        /// <summary>
        /// Identified the CommandParameter dependancy property
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(PinButton), new PropertyMetadata(null, CommandParameterPropertyChanged));

        /// <summary>
        /// CommandParameter property.
        /// </summary>
        public object CommandParameter
        {
            get
            {
                return GetValue(CommandParameterProperty);
            }

            set
            {
                SetValue(CommandParameterProperty, value);
            }
        }

        /// <summary>
        /// Propagates the updated CommandParameter value to the relevant control within the user control
        /// </summary>
        /// <param name="dependencyObject"></param>
        /// <param name="args"></param>
        private static void CommandParameterPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            PinButton button = dependencyObject as PinButton;
            if (button == null)
            {
                return;
            }

            // The parameter is passed through unchanged, including null.
            button.PART_OuterButton.CommandParameter = args.NewValue;
        }
        #endregion

        #region CommandTarget

        /// <summary>
        /// Identified the CommandTarget dependancy property
        /// </summary>
        public static readonly DependencyProperty CommandTargetProperty =
            DependencyProperty.Register("CommandTarget", typeof(IInputElement), typeof(PinButton), new PropertyMetadata(null, CommandTargetPropertyChanged));

        /// <summary>
        /// CommandTarget property.
        /// </summary>
        public IInputElement CommandTarget
        {
            get
            {
                return (IInputElement)GetValue(CommandTargetProperty);
            }

            set
            {
                SetValue(CommandTargetProperty, value);
            }
        }

        /// <summary>
        /// Propagates the updated CommandTarget value to the relevant control within the user control
        /// </summary>
        /// <param name="dependencyObject"></param>
        /// <param name="args"></param>
        private static void CommandTargetPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            PinButton button = dependencyObject as PinButton;
            if (button == null)
            {
                return;
            }

            // A value that is not an IInputElement becomes null. Routed commands then fall back to
            // WPF's default target.
            button.PART_OuterButton.CommandTarget = args.NewValue as IInputElement;
        }
        #endregion

        #region IsChecked

        /// <summary>
        /// Identified the IsChecked dependancy property
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(PinButton));

        /// <summary>
        /// IsChecked property.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return (bool)GetValue(IsCheckedProperty);
            }

            set
            {
                SetValue(IsCheckedProperty, value);
            }
        }
        #endregion
    }
}

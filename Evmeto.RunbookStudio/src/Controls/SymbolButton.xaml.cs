using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Evmeto.RunbookStudio.Controls
{
    /// <summary>
    /// Interaction logic for SymbolButton.xaml
    /// </summary>
    public partial class SymbolButton : UserControl, ICommandSource
    {
        /// <summary>
        /// The class implements ICommandSource through the Command, CommandParameter and
        /// CommandTarget properties below.
        /// </summary>
        public SymbolButton()
        {
            this.InitializeComponent();
            // DataContext is set on LayoutRoot rather than on the control. Template bindings see
            // this control, while a consumer's bindings on SymbolButton keep the inherited
            // DataContext.
            LayoutRoot.DataContext = this;
        }


        /// <summary>
        /// Identified the Command dependancy property
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(SymbolButton), new PropertyMetadata(null, CommandPropertyChanged));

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
            // The callback is shared static metadata. This guard ignores any owner that is not a
            // SymbolButton.
            SymbolButton button = dependencyObject as SymbolButton;
            if (button == null)
            {
                return;
            }

            // PART_Button is what gets clicked, so it must carry the command. A value that is not
            // an ICommand becomes null.
            button.PART_Button.Command = args.NewValue as ICommand;
        }

        /// <summary>
        /// Identified the CommandParameter dependancy property
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(SymbolButton), new PropertyMetadata(null, CommandParameterPropertyChanged));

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
            SymbolButton button = dependencyObject as SymbolButton;
            if (button == null)
            {
                return;
            }

            // The parameter is passed through unchanged, including null.
            button.PART_Button.CommandParameter = args.NewValue;
        }



        /// <summary>
        /// Identified the CommandTarget dependancy property
        /// </summary>
        public static readonly DependencyProperty CommandTargetProperty =
            DependencyProperty.Register("CommandTarget", typeof(IInputElement), typeof(SymbolButton), new PropertyMetadata(null, CommandTargetPropertyChanged));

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
            SymbolButton button = dependencyObject as SymbolButton;
            if (button == null)
            {
                return;
            }

            // A value that is not an IInputElement becomes null, so routed commands use WPF's
            // default target.
            button.PART_Button.CommandTarget = args.NewValue as IInputElement;
        }

        #region Symbol

        /// <summary>
        /// Identified the Symbol dependancy property
        /// </summary>
        public static readonly DependencyProperty SymbolProperty =
            DependencyProperty.Register("Symbol", typeof(string), typeof(SymbolButton));

        /// <summary>
        /// Symbol property.
        /// </summary>
        public string Symbol
        {
            get
            {
                return (string)GetValue(SymbolProperty);
            }

            set
            {
                SetValue(SymbolProperty, value);
            }
        }
        #endregion

        #region Text

        /// <summary>
        /// Identified the Text dependancy property
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(SymbolButton));

        /// <summary>
        /// Text property.
        /// </summary>
        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }

            set
            {
                SetValue(TextProperty, value);
            }
        }
        #endregion
    }
}

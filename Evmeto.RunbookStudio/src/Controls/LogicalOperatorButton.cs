/*
 * Keeps GroupType and the displayed text in step. The property callback writes Content on every
 * change, whether the value came from a click or from a binding.
 */
using System.Windows;
using System.Windows.Controls;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Controls
{
    /// <summary>
    /// Shows how the conditions of a group are joined (And / Or); clicking switches it.
    /// </summary>
    public class LogicalOperatorButton : Button
    {
        /// <summary>
        /// The binding is two-way by default, so a click writes the new operator back to the bound
        /// group.
        /// </summary>
        public static readonly DependencyProperty GroupTypeProperty =
            DependencyProperty.Register(nameof(GroupType), typeof(LogicalOperator), typeof(LogicalOperatorButton), new FrameworkPropertyMetadata(LogicalOperator.And, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnGroupTypeChanged));

        public LogicalOperatorButton()
        {
            // The changed callback does not run for the default value, so the initial text is set
            // here.
            Content = LogicalOperator.And.ToString();
        }

        public LogicalOperator GroupType
        {
            get { return (LogicalOperator)GetValue(GroupTypeProperty); }
            set { SetValue(GroupTypeProperty, value); }
        }

        protected override void OnClick()
        {
            // Switching happens before base.OnClick, so Click handlers and Command already see the
            // new value. Any value other than And becomes And.
            GroupType = GroupType == LogicalOperator.And ? LogicalOperator.Or : LogicalOperator.And;
            base.OnClick();
        }

        private static void OnGroupTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LogicalOperatorButton)d).Content = e.NewValue.ToString();
        }
    }
}

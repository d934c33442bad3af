// Stand-in for ReactiveUI.Wpf's binding hook that gives lists their item views (not served by any registry here):
// when a view binds an ItemsControl's ItemsSource and the control has no ItemTemplate, ItemTemplateSelector or
// DisplayMemberPath, each item is shown through a ViewModelViewHost bound to it.
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ReactiveUI.Wpf
{
    internal sealed class AutoDataTemplateBindingHook : IPropertyBindingHook
    {
        public bool ExecuteHook(
            object source,
            object target,
            Func<IObservedChange<object, object>[]> getCurrentViewModelProperties,
            Func<IObservedChange<object, object>[]> getCurrentViewProperties,
            BindingDirection direction)
        {
            IObservedChange<object, object> viewProperty = getCurrentViewProperties().LastOrDefault();
            if (viewProperty?.Sender is ItemsControl itemsControl
                && (viewProperty.Expression as MemberExpression)?.Member.Name == nameof(ItemsControl.ItemsSource)
                && itemsControl.ItemTemplate == null
                && itemsControl.ItemTemplateSelector == null
                && string.IsNullOrEmpty(itemsControl.DisplayMemberPath))
            {
                FrameworkElementFactory host = new FrameworkElementFactory(typeof(ViewModelViewHost));
                host.SetBinding(ViewModelViewHost.ViewModelProperty, new Binding());
                itemsControl.ItemTemplate = new DataTemplate { VisualTree = host };
            }

            return true;
        }
    }
}

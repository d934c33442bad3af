using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using EnsureThat;

namespace Evmeto.RunbookStudio.Extensions;

public static class ThicknessExtensions
{
    public static bool IsEmpty(this Thickness value)
    {
        // Empty means the four sides sum to less than 0.1. For example, 0.02 on each side sums to
        // 0.08 and is empty; 0.05 on each side sums to 0.2 and is not.
        return value.Left + value.Top + value.Right + value.Bottom < 0.1;
    }
}

/// <summary>
/// Extensions which assist when walking UI Tree.
/// </summary>
public static class DependencyObjectExtensions
{
    /// <summary>
    /// Walk the UI tree and attempt to return the first found dependency object of typed property.
    /// </summary>
    /// <typeparam name="TElement">Type of the element.</typeparam>
    /// <param name="dObj">The dependency object.</param>
    /// <param name="element">The matching element or null.</param>
    /// <returns></returns>
    public static bool TryCast<TElement>(this DependencyObject dObj, out TElement element)
        where TElement : UIElement
    {
        // This is only a type test and walks no tree. A null dObj gives false with element null.
        element = dObj as TElement;
        return element != null;
    }

    /// <summary>
    /// Walks up the visual tree to find the first control that matches `condition`
    /// </summary>
    /// <param name="child"></param>
    /// <param name="condition"></param>
    /// <returns></returns>
    public static DependencyObject FindAncestor(
        this DependencyObject child,
        Predicate<DependencyObject> condition)
    {
        Ensure.Any.IsNotNull(condition, nameof(condition));

        // The start object is tested first, so an element that matches condition returns itself.
        // Every object on the path must be a Visual or Visual3D for GetParent.
        while (child != null)
        {
            if (condition(child))
            {
                return child;
            }

            child = VisualTreeHelper.GetParent(child);
        }

        // Null when the root is reached without a match, or when child is null.
        return null;
    }

    /// <summary>
    /// Walk the UI tree and find the first matching element of typed property.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <returns></returns>
    public static T FindChild<T>(this DependencyObject parent) where T : DependencyObject
    {
        return parent.FindChild<T>(child => true);
    }

    /// <summary>
    /// Walk the UI tree and find the first matching element of typed property (i.e. DataGrid)
    /// that has the specified predicate.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <param name="predicate">The predicate.</param>
    /// <returns></returns>
    public static T FindChild<T>(this DependencyObject parent,
                                 Func<T, bool>         predicate) where T : DependencyObject
    {
        // First throws InvalidOperationException when nothing matches. Use TryFindChild where
        // absence is expected.
        return parent.FindChildren(predicate).First();
    }

    /// <summary>
    /// Walk the UI tree and attempt to find the first matching element of typed property.
    /// </summary>
    /// <param name="parent"></param>
    /// <param name="foundChild"></param>
    /// <returns></returns>
    public static bool TryFindChild<T>(this DependencyObject parent,
                                       out T foundChild)
        where T : DependencyObject
    {
        return parent.TryFindChild(child => true, out foundChild);
    }

    /// <summary>
    /// Walk the UI tree and attempt to find the first matching element of typed property (i.e. DataGrid)
    /// that has the specified predicate.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="parent"></param>
    /// <param name="predicate"></param>
    /// <param name="foundChild"></param>
    /// <returns></returns>
    public static bool TryFindChild<T>(this DependencyObject parent,
                                       Func<T, bool>         predicate,
                                       out T                 foundChild)
        where T : DependencyObject
    {
        foundChild = default;
        // ToList walks the whole subtree before the first match is taken.
        var foundChildren = parent.FindChildren(predicate).ToList();
        if (!foundChildren.Any())
        {
            return false;
        }

        foundChild = foundChildren.First();
        return true;
    }

    /// <summary>
    /// Walk the UI tree and find descending elements of typed property (i.e. DataGrid)
    /// that have the specified predicate.
    /// </summary>
    /// <param name="parent"></param>
    /// <param name="predicate"></param>
    /// <returns></returns>
    public static IEnumerable<T> FindChildren<T>(this DependencyObject parent,
                                                 Func<T, bool> predicate = null)
        where T : DependencyObject
    {
        var children = new List<DependencyObject>();
        // Only Visual and Visual3D objects have visual children here. Other objects, such as
        // content elements, yield nothing and never reach VisualTreeHelper.
        if (parent is Visual or Visual3D)
        {
            var childCount = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < childCount; i++)
            {
                children.Add(VisualTreeHelper.GetChild(parent, i));
            }
        }

        // Depth-first pre-order: a child comes before its own descendants, and they all come
        // before its next sibling.
        foreach (var child in children)
        {
            if (child is T result)
            {
                if (predicate?.Invoke(result) ?? true)
                {
                    yield return result;
                }
            }

            foreach (var item in child.FindChildren(predicate))
            {
                yield return item;
            }
        }
    }
}

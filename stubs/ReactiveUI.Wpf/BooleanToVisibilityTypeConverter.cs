// Stand-in for ReactiveUI.Wpf's boolean-to-visibility binding converter and its hint flags.
using System;
using System.Windows;

namespace ReactiveUI
{
    [Flags]
    public enum BooleanToVisibilityHint
    {
        None = 0,
        Inverse = 1 << 1,
        UseHidden = 1 << 2,
    }

    /// <summary>
    /// Converts a bool to Visible or Collapsed (Hidden with UseHidden), and back; Inverse swaps
    /// the mapping. The hint is passed as the conversion hint of a binding.
    /// </summary>
    public class BooleanToVisibilityTypeConverter : IBindingTypeConverter
    {
        public int GetAffinityForObjects(Type fromType, Type toType)
        {
            if (fromType == typeof(bool) && toType == typeof(Visibility))
                return 10;
            if (fromType == typeof(Visibility) && toType == typeof(bool))
                return 10;
            return 0;
        }

        public bool TryConvert(object from, Type toType, object conversionHint, out object result)
        {
            var hint = conversionHint is BooleanToVisibilityHint h ? h : BooleanToVisibilityHint.None;
            var inverse = (hint & BooleanToVisibilityHint.Inverse) != 0;

            if (toType == typeof(Visibility) && from is bool value)
            {
                var notVisible = (hint & BooleanToVisibilityHint.UseHidden) != 0 ? Visibility.Hidden : Visibility.Collapsed;
                result = value ^ inverse ? Visibility.Visible : notVisible;
                return true;
            }

            if (from is Visibility visibility)
            {
                result = (visibility == Visibility.Visible) ^ inverse;
                return true;
            }

            result = null;
            return false;
        }
    }
}

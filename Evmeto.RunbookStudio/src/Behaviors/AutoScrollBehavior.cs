/*
 * Keeps a ScrollViewer scrolled to the bottom. On every layout pass it compares the content's
 * extent height with the last one it saw, and scrolls to the end only when that height has
 * changed.
 */
using System;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace Evmeto.RunbookStudio.Behaviors
{
    public sealed class AutoScrollBehavior : Behavior<ScrollViewer>
    {
        /// <summary>
        /// Last extent height scrolled to. It starts at 0, so the first layout with non-empty
        /// content triggers one scroll.
        /// </summary>
        private double _height;

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.LayoutUpdated += LayoutUpdated;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.LayoutUpdated -= LayoutUpdated;
            base.OnDetaching();
        }

        private void LayoutUpdated(object sender, EventArgs e)
        {
            if (AssociatedObject == null)
            {
                return;
            }

            if (AssociatedObject.ExtentHeight != _height)
            {
                AssociatedObject.ScrollToVerticalOffset(AssociatedObject.ExtentHeight);
                _height = AssociatedObject.ExtentHeight;
            }
        }
    }
}

/*
 * Renders a WPF element into a bitmap at three times the standard 96 DPI. It paints the element
 * through a visual brush onto a drawing visual, covering the area from the element's
 * descendant-bounds origin out to that origin plus its render size.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Evmeto.RunbookStudio.Extensions
{
    internal static class FrameworkElementEx
    {
        public static BitmapSource ConvertToBitmap(this FrameworkElement frameworkElement)
        {
            // Clipping is switched on for the element itself and stays on after this method
            // returns.
            frameworkElement.ClipToBounds = true;

            Rect bounds = VisualTreeHelper.GetDescendantBounds(frameworkElement);
            int dpiMultiplier = 3;

            double contentWidth = frameworkElement.RenderSize.Width;
            double contentHeight = frameworkElement.RenderSize.Height;

            double xOrigin = bounds.X;
            double rightBoundary = xOrigin + contentWidth;

            double yOrigin = bounds.Y;
            double bottomBoundary = yOrigin + contentHeight;

            // The pixel size spans from zero to the far edge, scaled by the multiplier: a right
            // boundary of 100.5 rounds to 101 and gives 303 pixels.
            int width = (int)(Math.Round(rightBoundary, MidpointRounding.AwayFromZero) * dpiMultiplier);
            int height = (int)(Math.Round(bottomBoundary, MidpointRounding.AwayFromZero) * dpiMultiplier);

            RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap(width, height, dpiMultiplier * 96, dpiMultiplier * 96, PixelFormats.Pbgra32);
            DrawingVisual drawingVisual = new DrawingVisual();

            using (DrawingContext context = drawingVisual.RenderOpen())
            {
                VisualBrush visualBrush = new VisualBrush(frameworkElement);
                context.DrawRectangle(visualBrush, null, new Rect(new Point(xOrigin, yOrigin), new Point(rightBoundary, bottomBoundary)));
            }

            renderTargetBitmap.Render(drawingVisual);
            return renderTargetBitmap;
        }
    }
}

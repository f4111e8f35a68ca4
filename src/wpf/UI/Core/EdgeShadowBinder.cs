/*
 * Turns rectangles on the left and right edges of a borderless window into drag handles that
 * change its width. Pressing the left button captures the mouse and releasing it frees the
 * capture; while captured, each move derives a new width from the pointer's x in window
 * coordinates.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Shapes;

namespace ObvoTia.wpf.UI.Core
{
    /// <summary>
    /// Lets the edge rectangles of a borderless window resize it by dragging.
    /// </summary>
    public class EdgeShadowBinder
    {
        private readonly Window _window;

        public EdgeShadowBinder(Window window)
        {
            _window = window;
        }

        /// <summary>
        /// The left edge.
        /// </summary>
        public void BindLeftEdge(Rectangle rectangle)
        {
            Bind(rectangle, true);
        }

        /// <summary>
        /// The right edge.
        /// </summary>
        public void BindRightEdge(Rectangle rectangle)
        {
            Bind(rectangle, false);
        }

        private void Bind(Rectangle rectangle, bool isLeft)
        {
            rectangle.Cursor = Cursors.SizeWE;
            rectangle.MouseLeftButtonDown += (sender, e) =>
            {
                rectangle.CaptureMouse();
                e.Handled = true;
            };
            rectangle.MouseLeftButtonUp += (sender, e) => rectangle.ReleaseMouseCapture();
            rectangle.MouseMove += (sender, e) =>
            {
                if (!rectangle.IsMouseCaptured)
                {
                    return;
                }
                double x = e.GetPosition(_window).X;
                // The left edge of an 800-wide window dragged to x=30 gives width 770, and Left
                // moves by 30 so the right side stays put; the right edge at x=850 gives width
                // 850.
                double width = isLeft ? _window.ActualWidth - x : x;
                // Moves narrower than both the window's MinWidth and the system minimum are
                // ignored, so the edge stops rather than clamping.
                if (width < Math.Max(_window.MinWidth, SystemParameters.MinimumWindowWidth))
                {
                    return;
                }
                if (isLeft)
                {
                    _window.Left += x;
                }
                _window.Width = width;
            };
        }
    }
}

using System.Drawing;
using System.Windows.Forms;

namespace CyroRen.Display {
    public class Display {
        /// <summary>
        /// Gets a normalized coordinate point for a window on a multi-monitor system so it appears on the monitor that
        /// the input point is currently in. This is useful to ensure dialogs and other windows don't somehow get
        /// "teleported" to another monitor when using multiple monitors.
        /// </summary>
        /// <param name="point">The desired location of the window on the screen.</param>
        /// <param name="size">The size of the window.</param>
        /// <returns>A new point containing the normilzed coordinates.</returns>
        public static Point NormalizeOnScreen(Point point, Size size) {
            // The point only picks the monitor, and its own X and Y are dropped. The window's
            // bottom-right corner meets the monitor's bottom-right corner. E.g. bounds 1920,0 to
            // 3840,1080 with size 400x300 give 3440,780. A window larger than the monitor lands
            // past its left or top edge.
            return new Point {
                X = GetMaxWidth(point) - size.Width,
                Y = GetMaxHeight(point) - size.Height
            };
        }

        /// <summary>
        /// Gets the max screen width of the screen the point is currently in
        /// </summary>
        /// <param name="point">A screen point</param>
        /// <returns>The right edge of the screen the point is in.</returns>
        public static int GetMaxWidth(Point point) {
            // Screen.FromPoint picks the nearest monitor when the point lies on none. Bounds.Right
            // equals X plus Width.
            var screen = Screen.FromPoint(point);
            return screen.Bounds.Right;
        }

        /// <summary>
        /// Gets the max screen height of the screen the point is currently in
        /// </summary>
        /// <param name="point">A screen point</param>
        /// <returns>The bottom edge of the screen the point is in.</returns>
        public static int GetMaxHeight(Point point) {
            var screen = Screen.FromPoint(point);
            return screen.Bounds.Bottom;
        }
    }
}

/*
 * Builds a GraphicsPath that covers every pixel of a bitmap differing from a transparent color,
 * one pixel-high rectangle per horizontal run, so irregular shapes get an outline.
 */
using System.Drawing.Drawing2D;
using System.Drawing;

namespace CyroRen
{
    class DrawHelper
    {
        public static GraphicsPath CalculateGraphicsPathFromBitmap(Bitmap bitmap)
        {
            return DrawHelper.CalculateGraphicsPathFromBitmap(bitmap, Color.Empty);
        }

        public static GraphicsPath CalculateGraphicsPathFromBitmap(Bitmap bitmap, Color colorTransparent)
        {
            GraphicsPath gp = new GraphicsPath();

            // Color.Empty means no color was given, so the top-left pixel's color is taken as
            // transparent.
            if (colorTransparent == Color.Empty)
            {
                colorTransparent = bitmap.GetPixel(0, 0);
            }

            for (int y = 0; y < bitmap.Height; ++y)
            {
                int x0 = 0;

                for (int x = 0; x < bitmap.Width; ++x)
                {
                    if (bitmap.GetPixel(x, y).ToArgb() != colorTransparent.ToArgb())
                    {
                        x0 = x;

                        int x1 = x;

                        for (x1 = x0; x1 < bitmap.Width; ++x1)
                        {
                            if (bitmap.GetPixel(x1, y).ToArgb() == colorTransparent.ToArgb())
                            {
                                break;
                            }
                        }

                        // For a row T A A T, x0 is 1 and the scan stops at x1 = 3, giving width 2;
                        // setting x to x1 lets the loop's ++x skip the pixel that ended the run.
                        gp.AddRectangle(new Rectangle(x0, y, x1 - x0, 1));
                        x = x1;
                    }
                }
            }

            return gp;
        }
    }
}

/*
 * Static helpers that build rounded-rectangle GraphicsPath outlines for custom painting. Both
 * overloads shrink the rectangle first and throw InTouchUiException if the result has negative
 * size. They then trace the corners clockwise from the top-left and join them with straight edges.
 */
using ZentaTor.BriraTia.UI.Error;
using System.Drawing;
using System.Drawing.Drawing2D;


namespace ZentaTor.BriraTia.UI.Controls
{
    public class GraphicsHelper
    {
        /// <summary>
        /// Treats a corner box with zero or negative width or height as having no arc.
        /// </summary>
        private static bool _isSingular(Rectangle rect)
        {
            return (rect.Height <= 0 || rect.Width <= 0);
        }

        // cornerRadius (e.g., the larger the value, the more rounding the corners)
        public static GraphicsPath CreateRoundRectandlePath(Rectangle rect, int corner_radius)
        {
            // Adjust the rectangle's size and deal with negative numbers
            rect.Size = new Size(rect.Width - 2, rect.Height - 2);

            // After shrinking by 2, any input narrower or shorter than 2 pixels throws; exactly 2
            // gives a zero-size rectangle.
            if (rect.Width < 0 || rect.Height < 0) { throw new InTouchUiException("Rectangles with negative dimensions are not supported!"); }

            GraphicsPath path = new GraphicsPath();

            // Corner boxes are 2 * corner_radius square; for rect (0,0,22,12) and radius 3, the
            // shrunk 20 by 10 rectangle gives 6 by 6 boxes at (0,0), (14,0), (14,4) and (0,4).
            Rectangle nw = new Rectangle(rect.X, rect.Y, corner_radius * 2, corner_radius * 2);
            Rectangle sw = new Rectangle(rect.X, rect.Bottom - corner_radius * 2, corner_radius * 2, corner_radius * 2);
            Rectangle ne = new Rectangle(rect.Right - corner_radius * 2, rect.Y, corner_radius * 2, corner_radius * 2);
            Rectangle se = new Rectangle(rect.Right - corner_radius * 2, rect.Bottom - corner_radius * 2, corner_radius * 2, corner_radius * 2);

                path.AddArc(nw, 180, 90);
                path.AddLine(new Point(nw.Right, nw.Y), new Point(ne.Left, ne.Y));
                
                path.AddArc(ne, -90, 90);
                path.AddLine(new Point(ne.Right, ne.Bottom), new Point(se.Right, se.Y));
               
                path.AddArc(se, 0, 90);
                path.AddLine(new Point(se.X, se.Bottom), new Point(sw.Right, sw.Bottom));

                path.AddArc(sw, 90, 90);
                // The closing left edge stops 4 pixels above the bottom of the top-left box
                // instead of meeting the first arc.
                path.AddLine(new Point(sw.X, sw.Y), new Point(nw.Left, nw.Bottom - 4));
            return path;
        }

        /// <summary>
        /// Here each corner argument is the side of its corner box, not a radius, and the rectangle
        /// shrinks by only 1.
        /// </summary>
        public static GraphicsPath CreateRoundRectandlePath(Rectangle rect, int left_top_corner, int right_top_corner, int left_bot_corner, int right_bot_corner)
        {
            // Adjust the rectangle's size and deal with negative numbers
            rect.Size = new Size(rect.Width - 1, rect.Height - 1);

            if (rect.Width < 0 || rect.Height < 0) { throw new InTouchUiException("Rectangles with negative dimensions are not supported!"); }

            GraphicsPath path = new GraphicsPath();

            Rectangle nw = new Rectangle(rect.X, rect.Y, left_top_corner, left_top_corner);
            Rectangle sw = new Rectangle(rect.X, rect.Bottom - left_bot_corner, left_bot_corner, left_bot_corner);
            Rectangle ne = new Rectangle(rect.Right - right_top_corner, rect.Y, right_top_corner, right_top_corner);
            Rectangle se = new Rectangle(rect.Right - right_bot_corner, rect.Bottom - right_bot_corner, right_bot_corner, right_bot_corner);

            // A zero corner skips its arc, so the straight edges meet at a square corner.
            if (!_isSingular(nw))
                path.AddArc(nw, 180, 90);

            path.AddLine(new Point(nw.Right, nw.Y), new Point(ne.Left, ne.Y));

            if (!_isSingular(ne))
                path.AddArc(ne, -90, 90);

            path.AddLine(new Point(ne.Right, ne.Bottom), new Point(se.Right, se.Y));
            
            if (!_isSingular(se))
                path.AddArc(se, 0, 90);
            
            path.AddLine(new Point(se.X, se.Bottom), new Point(sw.Right, sw.Bottom));

            if (!_isSingular(sw))
                path.AddArc(sw, 90, 90);

            // With no top-left arc, the last line ends at the top-left point itself rather than 4
            // pixels above the box bottom.
            path.AddLine(new Point(sw.X, sw.Y), new Point(nw.Left, _isSingular(nw) ? nw.Top : nw.Bottom - 4));
            return path;
        }
    }
}

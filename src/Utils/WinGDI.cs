/*
 * Declares gdi32 functions for drawing with a pen, lines and arcs on a raw device context handle.
 * A pen from CreatePen must be selected into the context with SelectObject to draw, and released
 * with DeleteObject. ArcTo draws from the current position that MoveToEx and LineTo set.
 */
using System;
using System.Runtime.InteropServices;

namespace TexTricotControls.Utils
{
    /// <summary>
    /// Calls of Windows GDI (gdi32.dll) on a device context.
    /// </summary>
    public static class WinGDI
    {
        public enum PenStyle
        {
            /// <summary>
            /// The only pen style declared; geometric pens allow widths and joins beyond cosmetic
            /// pens.
            /// </summary>
            PS_GEOMETRIC = 0x00010000
        }

        public enum ArcDirection
        {
            /// <summary>
            /// Passed as an int to SetArcDirection, which sets how ArcTo sweeps.
            /// </summary>
            AD_COUNTERCLOCKWISE = 1,
            AD_CLOCKWISE = 2
        }

        [DllImport("gdi32.dll")]
        public static extern IntPtr CreatePen(PenStyle fnPenStyle, int nWidth, UInt32 crColor);

        [DllImport("gdi32.dll")]
        public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        [DllImport("gdi32.dll")]
        public static extern bool MoveToEx(IntPtr hdc, int X, int Y, IntPtr lpPoint);

        [DllImport("gdi32.dll")]
        public static extern bool LineTo(IntPtr hdc, int nXEnd, int nYEnd);

        [DllImport("gdi32.dll")]
        public static extern int SetArcDirection(IntPtr hdc, int ArcDirection);

        /// <summary>
        /// Draws a line from the current position to the arc's start, then the arc; the current
        /// position becomes the arc's end.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool ArcTo(IntPtr hdc, int nLeftRect, int nTopRect, int nRightRect, int nBottomRect,
            int nXRadial1, int nYRadial1, int nXRadial2, int nYRadial2);
    }
}

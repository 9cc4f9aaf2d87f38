using System.Drawing;
using System.Windows.Forms;

namespace TexTricotControls.Forms
{
    /// <summary>
    /// Represents a <see cref="Panel"/> that paints double-buffered: its background and its
    /// owner's Paint handler draw into a bitmap, which is then drawn on the panel at once.
    /// </summary>
    public class DoubleBufferPanel : Panel
    {
        public DoubleBufferPanel()
        {
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
        }

        /// <summary>
        /// The background is painted into the buffer by <see cref="OnPaint"/>.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (this.ClientSize.Width <= 0 || this.ClientSize.Height <= 0) return;
            using (var buffer = new Bitmap(this.ClientSize.Width, this.ClientSize.Height))
            {
                using (var g = Graphics.FromImage(buffer))
                {
                    var args = new PaintEventArgs(g, e.ClipRectangle);
                    base.OnPaintBackground(args);
                    base.OnPaint(args);
                }
                e.Graphics.DrawImageUnscaled(buffer, 0, 0);
            }
        }
    }

    /// <summary>
    /// Handles the ViewChanged event of a panel whose view was resized, moved or zoomed.
    /// </summary>
    public delegate void ViewChangedHandler();
}

/*
 * Paints a footer strip from three bitmaps held for the control's lifetime: the left and right end
 * pieces at their own widths and the middle piece stretched across the gap, redrawn on every
 * resize.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Griffin.Windows.UI
{
    /// <summary>
    /// A footer strip painted from the polished bottom images: the left and right ends as they are,
    /// the middle stretched between them.
    /// </summary>
    public class GriffinFooter : UserControl
    {
        private Bitmap _left = iTalkSync.Properties.Resources.polished_bottom_left;
        private Bitmap _middle = iTalkSync.Properties.Resources.polished_bottom_middle;
        private Bitmap _right = iTalkSync.Properties.Resources.polished_bottom_right;

        public GriffinFooter()
        {
            this.ResizeRedraw = true;
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            int width = this.ClientSize.Width;
            int height = this.ClientSize.Height;
            // Nearest-neighbour sampling with a half-pixel offset stretches the middle piece
            // without blurring it or blending its edges.
            g.InterpolationMode = InterpolationMode.NearestNeighbor;
            g.PixelOffsetMode = PixelOffsetMode.Half;
            // Drawn first so the ends overdraw it; in a 300 wide strip with 20 wide ends it covers
            // x 20 to 280.
            g.DrawImage(_middle, new Rectangle(_left.Width, 0, width - _left.Width - _right.Width, height));
            g.DrawImage(_left, new Rectangle(0, 0, _left.Width, height));
            g.DrawImage(_right, new Rectangle(width - _right.Width, 0, _right.Width, height));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _left.Dispose();
                _middle.Dispose();
                _right.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}

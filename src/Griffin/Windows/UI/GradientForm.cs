using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Griffin.Windows.UI
{
    /// <summary>
    /// A form whose background is a light gradient from top to bottom, repainted whole on resize.
    /// Transparent child controls show it through.
    /// </summary>
    public class GradientForm : Form
    {
        public GradientForm()
        {
            this.DoubleBuffered = true;
            this.ResizeRedraw = true;
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            Rectangle rect = this.ClientRectangle;
            if (rect.Width == 0 || rect.Height == 0)
                return;
            using (LinearGradientBrush brush = new LinearGradientBrush(rect, Color.White, Color.FromArgb(214, 219, 228), LinearGradientMode.Vertical))
            {
                e.Graphics.FillRectangle(brush, rect);
            }
        }
    }
}

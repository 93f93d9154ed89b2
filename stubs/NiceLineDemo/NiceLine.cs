// Stands in for the NiceLine control of the NiceLineDemo library: an etched horizontal line with
// an optional caption.
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace NiceLineDemo
{
    /// <summary>
    /// Draws a two-tone (dark over light) line across the control at the top, middle or bottom,
    /// broken around the caption, which sits vertically centred at the left, centre or right.
    /// </summary>
    public class NiceLine : Control
    {
        private string _caption = "";
        private LineVerticalAlign _lineVerticalAlign = LineVerticalAlign.Middle;
        private CaptionOrizontalAlign _captionOrizontalAlign = CaptionOrizontalAlign.Left;

        public NiceLine()
        {
            this.SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        [DefaultValue("")]
        public string Caption
        {
            get { return _caption; }
            set
            {
                _caption = value ?? "";
                this.Invalidate();
            }
        }

        [DefaultValue(LineVerticalAlign.Middle)]
        public LineVerticalAlign LineVerticalAlign
        {
            get { return _lineVerticalAlign; }
            set
            {
                _lineVerticalAlign = value;
                this.Invalidate();
            }
        }

        [DefaultValue(CaptionOrizontalAlign.Left)]
        public CaptionOrizontalAlign CaptionOrizontalAlign
        {
            get { return _captionOrizontalAlign; }
            set
            {
                _captionOrizontalAlign = value;
                this.Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int width = this.ClientSize.Width;
            int height = this.ClientSize.Height;
            int y = _lineVerticalAlign == LineVerticalAlign.Top ? 0 : _lineVerticalAlign == LineVerticalAlign.Bottom ? height - 2 : (height - 2) / 2;
            int gapStart = width;
            int gapEnd = width;
            if (_caption.Length > 0)
            {
                Size size = TextRenderer.MeasureText(e.Graphics, _caption, this.Font);
                int x = _captionOrizontalAlign == CaptionOrizontalAlign.Left ? 8 : _captionOrizontalAlign == CaptionOrizontalAlign.Right ? width - 8 - size.Width : (width - size.Width) / 2;
                TextRenderer.DrawText(e.Graphics, _caption, this.Font, new Point(x, (height - size.Height) / 2), this.ForeColor);
                gapStart = x - 2;
                gapEnd = x + size.Width + 2;
            }
            this.DrawLine(e.Graphics, 0, gapStart, y);
            this.DrawLine(e.Graphics, gapEnd, width, y);
        }

        private void DrawLine(Graphics g, int left, int right, int y)
        {
            if (right <= left)
                return;
            g.DrawLine(SystemPens.ControlDark, left, y, right - 1, y);
            g.DrawLine(SystemPens.ControlLightLight, left, y + 1, right - 1, y + 1);
        }
    }
}

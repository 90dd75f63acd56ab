/*
 * Draws a label as a filled circle behind centered text, filling it with CircleBackColor and
 * outlining it in BackColor before the base label paints the text.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Tallatix.InternetUpdate
{
  class CircularLabel : Label
  {
    private Color _circleBackColor;

    protected override void OnPaint(PaintEventArgs e)
    {
      TextAlign = ContentAlignment.MiddleCenter;
      Graphics g = e.Graphics;
      using (Pen p = new Pen(BackColor))
      using (SolidBrush b = new SolidBrush(_circleBackColor))
      {
        g.SmoothingMode = SmoothingMode.HighQuality;
        // Both sides use ClientSize.Height, so the circle's diameter is the height and any extra
        // width stays unpainted; subtracting one keeps the edge inside the client area.
        g.FillEllipse(b, new Rectangle(0, 0, ClientSize.Height - 1, ClientSize.Height - 1));
        g.DrawEllipse(p, 0, 0, ClientSize.Height - 1, ClientSize.Height - 1);
      }
      // Called last so the text lands on top of the circle.
      base.OnPaint(e);
    }
    [Category("Appearance"), Description("Circle Background Color."), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public Color CircleBackColor
    {
      get { return _circleBackColor; }
      set { _circleBackColor = value; }
    }

  }
}

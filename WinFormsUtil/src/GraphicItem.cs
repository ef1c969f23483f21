/*
 * Holds the image, text, tooltip, font, color, position, size, visibility and tag of one drawable
 * item. Bounds combines Location and Size, helpers resize the item to its image or by a factor,
 * and Dispose releases the image.
 */
using System;
using System.Drawing;

namespace WinFormsUtil
{
  public class GraphicItem : IDisposable
  {
    private Image img;
    private string text;
    private string tooltipText;
    private Point location;
    private Size size;
    private Font font;
    private Color foreColor;
    private bool visible;
    private object tag;

    public Image Image { get { return img; } set { img = value; } }
    public string Text { get { return text; } set { text = value; } }
    public string TooltipText { get { return tooltipText; } set { tooltipText = value; } }
    public Point Location { get { return location; } set { location = value; } }
    public Size Size { get { return size; } set { size = value; } }
    /// <summary>
    /// Bounds is built anew on each get, so changing the returned rectangle does not move the item;
    /// assign Bounds instead.
    /// </summary>
    public Rectangle Bounds { get { return new Rectangle(Location, Size); } set { Location = value.Location; Size = value.Size; } }

    public Font Font { get { return font; } set { font = value; } }
    public Color ForeColor { get { return foreColor; } set { foreColor = value; } }

    public bool Visible { get { return visible; } set { visible = value; } }
    public object Tag { get { return tag; } set { tag = value; } }

    public void ScaleToImage()
    {
      ScaleToImage(1);
    }

    public void ScaleToImage(double scale)
    {
      // Needs Image set; sizes truncate toward zero, so a 33-pixel width at scale 1.5 becomes 49.
      Size = new Size((int)(Image.Width * scale), (int)(Image.Height * scale));
    }

    public void Scale(double scale)
    {
      // Scales the current size, so repeated calls compound.
      Size = new Size((int)(Size.Width * scale), (int)(Size.Height * scale));
    }

    public override string ToString()
    {
      return Text;
    }

    public virtual void Dispose()
    {
      if (Image != null) Image.Dispose();
    }
  }
}

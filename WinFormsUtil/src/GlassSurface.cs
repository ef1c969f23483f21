/*
 * Paints a reflective glass floor: a gradient sky above a horizon line at HorizontY, a solid glass
 * colour below it, and a faded upside-down reflection under each graphic item. A bright band sits
 * along the horizon, and the item images are drawn last. Each paint copies the public GraphicItems
 * list into GraphicItemsSorted, ordered by bottom edge, and both the reflection pass and the item
 * pass draw in that order. Mouse clicks are hit-tested against GraphicItems and raise
 * ItemMouseClick for the item found. The property setters only store values and do not trigger a
 * repaint.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace WinFormsUtil
{
	/// <summary>
	/// Represents the glass object and manages graphic items for it.
	/// </summary>
	public class GlassSurface : Control, ISupportInitialize
	{
		/// <summary>
		/// Horizon position in client pixels; the glass begins at this row.
		/// </summary>
		private int m_HorizontY;
		private int m_GlassReflexAlpha;
		/// <summary>
		/// Fraction of an item's height that is mirrored as its reflection; 0.5 reflects the lower
		/// half.
		/// </summary>
		private double m_GlassReflexSizeRatio;
		/// <summary>
		/// Height in pixels of the bright band drawn along the horizon; 0 or less skips it.
		/// </summary>
		private int m_HorizontBrightHeight;
		private Color m_GlassColor;
		private Color m_HorizontSkyColor;
		private Color m_HorizontBrightColor;

		[Category("Appearance")]
		[DefaultValue(64)]
		public int HorizontY
		{
			get { return m_HorizontY; }
			set { m_HorizontY = value; }
		}

		[Category("Appearance")]
		[DefaultValue(127)]
		public int GlassReflexAlpha
		{
			get { return m_GlassReflexAlpha; }
			set { m_GlassReflexAlpha = value; }
		}

		[DefaultValue(0.5)]
		[Category("Appearance")]
		public double GlassReflexSizeRatio
		{
			get { return m_GlassReflexSizeRatio; }
			set { m_GlassReflexSizeRatio = value; }
		}

		[Category("Appearance")]
		[DefaultValue(32)]
		public int HorizontBrightHeight
		{
			get { return m_HorizontBrightHeight; }
			set { m_HorizontBrightHeight = value; }
		}

		[DefaultValue(typeof(Color), "Black")]
		[Category("Appearance")]
		public Color GlassColor
		{
			get { return m_GlassColor; }
			set { m_GlassColor = value; }
		}

		[DefaultValue(typeof(Color), "White")]
		[Category("Appearance")]
		public Color HorizontSkyColor
		{
			get { return m_HorizontSkyColor; }
			set { m_HorizontSkyColor = value; }
		}

		[Category("Appearance")]
		[DefaultValue(typeof(Color), "Gray")]
		public Color HorizontBrightColor
		{
			get { return m_HorizontBrightColor; }
			set { m_HorizontBrightColor = value; }
		}

		/// <summary>
		/// Restores the same values the DefaultValue attributes declare; the constructor calls it,
		/// so a new control starts at those defaults.
		/// </summary>
		public void ResetProperties()
		{
			HorizontY = 64;
			GlassReflexAlpha = 127;
			GlassReflexSizeRatio = 0.5;
			HorizontBrightHeight = 32;
			GlassColor = Color.Black;
			HorizontSkyColor = Color.White;
			HorizontBrightColor = Color.Gray;
		}


		/// <summary>
		/// Occurs when a graphic item receives a mouse click
		/// </summary>
		public event EventHandler<GraphicShadowItemMouseEventArgs> ItemMouseClick;

		public List<GraphicShadowItem> GraphicItems = new List<GraphicShadowItem>();
		/// <summary>
		/// Reused scratch list, refilled and re-sorted on every paint.
		/// </summary>
		private List<GraphicShadowItem> GraphicItemsSorted = new List<GraphicShadowItem>();
		
		/// <summary>
		/// Creates a new instance of GlassSurface
		/// </summary>
		public GlassSurface()
			: base()
		{
			ResetProperties();
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{

			// The sky gradient runs from BackColor at the top to HorizontSkyColor at the horizon,
			// and is skipped when the horizon is at or above the top or the two colours are equal.
			if (HorizontY > 0 && BackColor != HorizontSkyColor)
			{
				using (LinearGradientBrush gBrush = new LinearGradientBrush(new Point(0, 0), new Point(0, HorizontY), BackColor, HorizontSkyColor))
					e.Graphics.FillRectangle(gBrush, new Rectangle(0, 0, Width, HorizontY));
			}

			Rectangle glassRectangle = new Rectangle(0, HorizontY, this.Width, this.Height);
			// Height is the full control height starting at HorizontY, so the rectangle runs past
			// the bottom edge; the clip limits painting to the visible glass.
			e.Graphics.SetClip(glassRectangle);
			using (SolidBrush brush = new SolidBrush(GlassColor))
				e.Graphics.FillRectangle(brush, glassRectangle);
		}

		/// <summary>
		/// Orders items by bottom edge, Y + Height. For example, an item at Y 10 with height 50
		/// (bottom 60) sorts before one at Y 40 with height 30 (bottom 70), so the second is drawn
		/// over the first.
		/// </summary>
		private int CompareZOrder(GraphicShadowItem i1, GraphicShadowItem i2)
		{
			if (i1.Bounds.Y + i1.Bounds.Height > i2.Bounds.Y + i2.Bounds.Height) return 1;
			if (i1.Bounds.Y + i1.Bounds.Height < i2.Bounds.Y + i2.Bounds.Height) return -1;
			return 0;
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			Rectangle glassRectangle = new Rectangle(0, HorizontY, this.Width, this.Height);
			e.Graphics.SetClip(glassRectangle);


			// Reflex
			if (GraphicItems != null)
			{
				GraphicItemsSorted.Clear();
				GraphicItemsSorted.AddRange(GraphicItems);
				GraphicItemsSorted.Sort(CompareZOrder);

				foreach (GraphicShadowItem item in GraphicItemsSorted)
				{
					if (item.ShadowVisible)
					{
						// Example: bounds (20,100,80,60), Z 4 and ratio 0.5 give a reflection area
						// of (20,164,80,30). It starts Z pixels below the item and is half its
						// height.
						Rectangle itemClipRectangle = item.Bounds;
						itemClipRectangle.Y += item.Bounds.Height + item.Z;
						itemClipRectangle.Height = (int)(item.Bounds.Height * GlassReflexSizeRatio);

						if (itemClipRectangle.Height > 0 && itemClipRectangle.Width > 0)
						{
							// These three steps move the area's top to the origin, flip it
							// vertically, then move it back down by its height. Drawing into the
							// same rectangle therefore comes out upside down.
							e.Graphics.TranslateTransform(-itemClipRectangle.X, -itemClipRectangle.Y);
							e.Graphics.ScaleTransform(1, -1, MatrixOrder.Append);
							e.Graphics.TranslateTransform(itemClipRectangle.X, itemClipRectangle.Y + itemClipRectangle.Height, MatrixOrder.Append);

							Rectangle sourceRectangle = new Rectangle();
							sourceRectangle.X = 0;
							// The source is the lower part of the image. For a 120-pixel-tall
							// image at ratio 0.5 it is rows 60 to 119, and after the flip the
							// item's bottom row sits nearest the item.
							sourceRectangle.Y = (int)(item.Image.Height * (1 - GlassReflexSizeRatio));
							sourceRectangle.Width = item.Image.Width;
							sourceRectangle.Height = (int)(item.Image.Height * GlassReflexSizeRatio);
							e.Graphics.DrawImage(item.Image, itemClipRectangle, sourceRectangle, GraphicsUnit.Pixel);
							e.Graphics.ResetTransform();

							// This overlay fades the reflection out. It runs from glass colour at
							// GlassReflexAlpha at the top to fully opaque glass colour at the
							// bottom, with the bell shape concentrating the opaque end.
							using (LinearGradientBrush gBrush = new LinearGradientBrush(
								itemClipRectangle.Location,
								new Point(itemClipRectangle.X, itemClipRectangle.Y + itemClipRectangle.Height),
								Color.FromArgb(GlassReflexAlpha, GlassColor),
								GlassColor))
							{
								gBrush.SetSigmaBellShape(1, 1);
								e.Graphics.FillRectangle(gBrush, itemClipRectangle);
							}
						}
					}
				}
			}


			// Horizont bright
			if (HorizontBrightHeight > 0)
			{
				// The band starts 5 pixels above the horizon and blends from transparent glass
				// colour to HorizontBrightColor. The bell shape puts the brightest colour at the
				// band's middle and fades it toward both edges.
				using (LinearGradientBrush gBrush = new LinearGradientBrush(
					new Point(glassRectangle.Location.X, glassRectangle.Location.Y - 1),
					new Point(glassRectangle.X, glassRectangle.Y + HorizontBrightHeight - 5),
					Color.FromArgb(0, GlassColor),
					HorizontBrightColor
					))
				{

					gBrush.SetSigmaBellShape(0, 0.5f);
					e.Graphics.FillRectangle(gBrush, new Rectangle(
						glassRectangle.X, glassRectangle.Y - 5, glassRectangle.Width, HorizontBrightHeight));
				}
			}

			// The clip is cleared so item images may extend above the horizon.
			e.Graphics.ResetClip();

			// Items
			foreach (GraphicShadowItem item in GraphicItemsSorted)
			{
				if (item.Visible && item.Bounds.Height > 0 && item.Bounds.Width > 0)
				{
					e.Graphics.DrawImage(item.Image, item.Bounds);
				}
			}
		}

		// Events

		public class GraphicShadowItemEventArgs : EventArgs
		{
			private GraphicShadowItem m_GraphicShadowItem;
			public GraphicShadowItem GraphicShadowItem
			{
				get { return this.m_GraphicShadowItem; }
				set { this.m_GraphicShadowItem = value; }
			}
		}


		public class GraphicShadowItemMouseEventArgs : GraphicShadowItemEventArgs
		{
			private GraphicShadowItem m_GraphicShadowItem;
			public new GraphicShadowItem GraphicShadowItem
			{
				get { return this.m_GraphicShadowItem; }
				set { this.m_GraphicShadowItem = value; }
			}

			private MouseEventArgs m_MouseEventArgs;
			public MouseEventArgs MouseEventArgs
			{
				get { return this.m_MouseEventArgs; }
				set { this.m_MouseEventArgs = value; }
			}
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);

			/* find the item where the user clicked */
			GraphicShadowItem item = this.GetItemAtPoint(e.Location);

			if (item != null)
			{
				if (ItemMouseClick != null)
				{
					ItemMouseClick(this, new GraphicShadowItemMouseEventArgs()
					{
						GraphicShadowItem = item,
						MouseEventArgs = e
					});
				}
			}
		}

		/// <summary>
		/// Gets the <see cref="GraphicShadowItem" /> at the specified point.
		/// </summary>
		/// <param name="pt">The point.</param>
		public GraphicShadowItem GetItemAtPoint(Point pt)
		{
			// Returns the first match in GraphicItems list order, which need not be the item drawn
			// on top where items overlap; null when nothing contains the point.
			foreach (GraphicShadowItem item in GraphicItems)
			{
				if (item.Bounds.Contains(pt))
				{
					return item;
				}
			}
			return null;

		}

		/// <summary>
		/// Gets the items at point.
		/// </summary>
		/// <param name="pt">The pt.</param>
		/// <returns>Collection of elements at specified points.</returns>
		public IEnumerable<GraphicShadowItem> GetItemsAtPoint(Point pt)
		{
			// Lazily yields every item whose bounds contain the point, in list order, reading the
			// live list as it is enumerated.
			foreach (GraphicShadowItem item in GraphicItems)
			{
				if (item.Bounds.Contains(pt))
				{
					yield return item;
				}
			}


		}

		/// <summary>
		/// Mixes two colors with ratio
		/// </summary>
		/// <param name="c1">The c1.</param>
		/// <param name="c2">The c2.</param>
		/// <param name="ratio">The ratio.</param>

		public Color MixColors(Color c1, Color c2, double ratio)
		{
			// ratio weights c1 and 1 - ratio weights c2, per channel, with truncation. For
			// example, red 200 and 100 at ratio 0.25 gives 50 + 75 = 125.
			return Color.FromArgb(
				(int)(c1.A * ratio + c2.A * (1 - ratio)),
				(int)(c1.R * ratio + c2.R * (1 - ratio)),
				(int)(c1.G * ratio + c2.G * (1 - ratio)),
				(int)(c1.B * ratio + c2.B * (1 - ratio))
					);
		}


		#region ISupportInitialize Members

		public void BeginInit()
		{
			// The designer calls BeginInit for ISupportInitialize controls, so double buffering is
			// switched on during designer-built initialisation.
			this.DoubleBuffered = true;
		}

		public void EndInit()
		{
		}

		#endregion
	}
}

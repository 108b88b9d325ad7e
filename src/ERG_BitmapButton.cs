using System;
using System.Drawing;
using System.Windows.Forms;

namespace BmLauncherUtils
{
	/// <summary>
	/// A button drawn as text on its parent's background: ButtonText in ForeColor, in
	/// MouseOverTextColour while the mouse is over it when MouseOverText is set, and a border in
	/// BorderRectColour when BorderRect is set. Its bitmaps are missing, so it draws none. A
	/// disabled button draws its text dimmed.
	/// </summary>
	public class ERG_BitmapButton : Control
	{
		string buttonText = "";

		public bool MouseOverText { get; set; }
		public Color MouseOverTextColour { get; set; }
		public bool BorderRect { get; set; }
		public Color BorderRectColour { get; set; }

		public ERG_BitmapButton()
		{
			SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
		}

		public string ButtonText
		{
			get { return buttonText; }
			set { buttonText = value; Invalidate(); }
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			Invalidate();
			base.OnMouseEnter(e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			Invalidate();
			base.OnMouseLeave(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// The mouse is asked where it is rather than tracked, so a button that was under it when
			// a dialog opened is not left lit after.
			bool mouseOver = ClientRectangle.Contains(PointToClient(MousePosition));
			Color colour = !Enabled ? Color.DimGray : (MouseOverText && mouseOver) ? MouseOverTextColour : ForeColor;
			if (BorderRect)
			{
				using (Pen pen = new Pen(Enabled ? BorderRectColour : Color.DimGray))
				{
					e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
				}
			}
			using (StringFormat format = new StringFormat())
			using (Brush brush = new SolidBrush(colour))
			{
				format.Alignment = StringAlignment.Center;
				format.LineAlignment = StringAlignment.Center;
				e.Graphics.DrawString(buttonText, Font, brush, ClientRectangle, format);
			}
		}
	}
}

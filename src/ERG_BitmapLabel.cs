using System;
using System.Drawing;
using System.Windows.Forms;

namespace BmLauncherUtils
{
	/// <summary>
	/// A label drawn as text on its parent's background, aligned across its width by StringAlign
	/// and centred down its height. Its bitmap is missing, so it draws none. A disabled label
	/// draws its text dimmed.
	/// </summary>
	public class ERG_BitmapLabel : Control
	{
		StringAlignment stringAlign = StringAlignment.Near;

		public ERG_BitmapLabel()
		{
			SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
			SetStyle(ControlStyles.Selectable, false);
		}

		public StringAlignment StringAlign
		{
			get { return stringAlign; }
			set { stringAlign = value; Invalidate(); }
		}

		protected override void OnTextChanged(EventArgs e)
		{
			Invalidate();
			base.OnTextChanged(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			using (StringFormat format = new StringFormat())
			using (Brush brush = new SolidBrush(Enabled ? ForeColor : Color.DimGray))
			{
				format.Alignment = stringAlign;
				format.LineAlignment = StringAlignment.Center;
				e.Graphics.DrawString(Text, Font, brush, ClientRectangle, format);
			}
		}
	}
}

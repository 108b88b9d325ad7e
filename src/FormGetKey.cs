using System;
using System.Drawing;
using System.Windows.Forms;

using BmLauncherUtils;

namespace BmLauncher
{
	/// <summary>
	/// The dialog that takes a key: it shows the action's name and its current key, and the next
	/// key press or mouse button that UnKeys knows closes it with OK. Shift, Ctrl and Alt are kept
	/// only where the action allows modifiers; a modifier key released on its own is taken as the
	/// key itself. Cancel closes it with the binding left as it was.
	/// </summary>
	public class FormGetKey : Form
	{
		int vKey;
		bool[] modifiers = new bool[3];
		bool allowModifiers;
		string prompt = "";

		public FormGetKey()
		{
			FormBorderStyle = FormBorderStyle.None;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = new Size(460, 180);
			BackColor = Color.Black;
			ForeColor = Color.White;
			// Key-ups reach the form even while the cancel button has the focus.
			KeyPreview = true;
			Font = Settings.GetControlFont();

			ERG_BitmapButton cancel = new ERG_BitmapButton();
			Settings.ApplyControlButtonStyle(cancel, true);
			cancel.ButtonText = Settings.GetLocaleString("GETKEY_CANCEL", "?");
			cancel.Bounds = new Rectangle(130, 130, BindingControls.controlWidth, BindingControls.controlHeight);
			cancel.Click += delegate { DialogResult = DialogResult.Cancel; };
			Controls.Add(cancel);
		}

		public void Initialise(int vKey, bool[] modifiers, string name, bool allowModifiers)
		{
			this.vKey = vKey;
			this.modifiers = modifiers;
			this.allowModifiers = allowModifiers;
			prompt = Settings.GetLocaleString("GETKEY_PROMPT", "?") + "\n" + name + "\n\n"
				+ Binding.BuildModifierString(modifiers) + Settings.GetLocaleKeyString(UnKeys.MapVKeyToUnKey(vKey), "Un-assigned");
			Invalidate();
		}

		public int GetVKeyCode() { return vKey; }
		public bool[] GetModifiers() { return modifiers; }

		void Take(int key, Keys modifierKeys)
		{
			// Only the first input counts, and only keys that UnKeys' table has.
			if (DialogResult != DialogResult.None || UnKeys.MapVKeyToUnKey(key) == "Unbound")
			{
				return;
			}
			vKey = key;
			modifiers = new bool[] {
				allowModifiers && (modifierKeys & Keys.Shift) != 0,
				allowModifiers && (modifierKeys & Keys.Control) != 0,
				allowModifiers && (modifierKeys & Keys.Alt) != 0 };
			DialogResult = DialogResult.OK;
		}

		// Every key press comes here first, before the form would use it to move the focus, click
		// or close, so Enter, Escape and the arrows can be bound too.
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			Keys key = keyData & Keys.KeyCode;
			if (key != Keys.ShiftKey && key != Keys.ControlKey && key != Keys.Menu)
			{
				Take((int)key, keyData);
			}
			return true;
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			// LeftShift, LeftControl and LeftAlt in UnKeys' table.
			switch (e.KeyCode)
			{
				case Keys.ShiftKey: Take(0xA0, Keys.None); break;
				case Keys.ControlKey: Take(0xA2, Keys.None); break;
				case Keys.Menu: Take(0xA4, Keys.None); break;
			}
			base.OnKeyUp(e);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			switch (e.Button)
			{
				case MouseButtons.Left: Take(0x01, ModifierKeys); break;
				case MouseButtons.Right: Take(0x02, ModifierKeys); break;
				case MouseButtons.Middle: Take(0x04, ModifierKeys); break;
				case MouseButtons.XButton1: Take(0x05, ModifierKeys); break;
				case MouseButtons.XButton2: Take(0x06, ModifierKeys); break;
			}
			base.OnMouseDown(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			using (StringFormat format = new StringFormat())
			using (Brush brush = new SolidBrush(ForeColor))
			{
				format.Alignment = StringAlignment.Center;
				e.Graphics.DrawString(prompt, Font, brush, new Rectangle(10, 20, ClientSize.Width - 20, 100), format);
				e.Graphics.DrawRectangle(Pens.WhiteSmoke, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
			}
			base.OnPaint(e);
		}
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BmLauncher;
using BmLauncherUtils;
using Xunit;

namespace BmLauncher.Tests
{
	public class FormTests
	{
		/// <summary>The key dialog driven as a user would: a key pressed and released, a mouse button, its cancel button.</summary>
		class GetKey : FormGetKey
		{
			public void Press(Keys keyData)
			{
				Message msg = new Message();
				ProcessCmdKey(ref msg, keyData);
				OnKeyUp(new KeyEventArgs(keyData));
			}
			public void Mouse(MouseButtons button) { OnMouseDown(new MouseEventArgs(button, 1, 10, 10, 0)); }
			public void Cancel() { InvokeOnClick(Controls.OfType<ERG_BitmapButton>().Single(), EventArgs.Empty); }
		}

		static void Click(Control control) { TestEnv.Click(control); }

		static ERG_BitmapButton Button(Form form, string text)
		{
			return form.Controls.OfType<ERG_BitmapButton>().First(b => b.ButtonText == text && b.Visible);
		}

		static ERG_BitmapLabel Label(Form form, string text)
		{
			return form.Controls.OfType<ERG_BitmapLabel>().First(l => l.Text == text);
		}

		static Binding Find(string name) { return Settings.Bindings.GetItems().First(b => b.DisplayName == name); }

		/// <summary>
		/// Clicks a key button; once the dialog is up, notes whether the screen is dimmed and sends
		/// the dialog a key press (a dialog that does not close is closed, so the test fails
		/// rather than hangs).
		/// </summary>
		static bool ClickAndPress(FormControls form, ERG_BitmapButton button, Keys key)
		{
			bool dimmed = false;
			Timer timer = new Timer { Interval = 50 };
			timer.Tick += delegate
			{
				FormGetKey dialog = Application.OpenForms.OfType<FormGetKey>().FirstOrDefault(f => f.Visible);
				if (dialog != null)
				{
					timer.Dispose();
					dimmed = form.Controls.Cast<Control>().All(c => !c.Enabled);
					Message msg = Message.Create(dialog.Handle, 0x100, (IntPtr)(int)key, IntPtr.Zero);	// WM_KEYDOWN
					dialog.PreProcessMessage(ref msg);
					if (dialog.DialogResult == DialogResult.None)
					{
						dialog.Close();
					}
				}
			};
			timer.Start();
			Click(button);
			return dimmed;
		}

		/// <summary>
		/// Strike's key button opens the dialog, the key pressed rebinds Strike and its row shows
		/// it, with the screen dimmed only while the dialog is open. When Launcher.ini forbids
		/// duplicates, the other bindings on F without modifiers (Interact, Counter's secondary)
		/// turn Unbound and their rows say so; Special Takedown, on Shift + F, keeps its key.
		/// </summary>
		[Theory]
		[InlineData(true, "F", 0x46)]
		[InlineData(false, "Unassigned", 0)]
		public void KeyPressedInTheDialogRebindsTheRow(bool allowDuplicates, string otherText, int otherKey)
		{
			string folder = TestEnv.NewFolder();
			string launcher = Path.Combine(folder, "Launcher.ini");
			File.WriteAllText(launcher, File.ReadAllText(launcher).Replace("AllowDuplicateBindings=true", "AllowDuplicateBindings=" + allowDuplicates));
			using (FormControls form = Program.Start(folder))
			{
				form.Show();
				Click(Button(form, "Next >"));
				Binding counterSecondary = Settings.Bindings.GetItems().Last(b => b.DisplayName == "Counter");
				counterSecondary.SetVKeyCode(0x46, new bool[3]);
				ERG_BitmapButton strikeButton = Button(form, "Left Mouse Button");
				ERG_BitmapButton interactButton = Button(form, "F");

				Assert.True(ClickAndPress(form, strikeButton, Keys.F));

				Assert.Equal(0x46, Find("Strike").GetVKeyCode());
				Assert.Equal("F", strikeButton.ButtonText);
				Assert.True(form.Controls.Cast<Control>().All(c => c.Enabled));
				Assert.Equal(otherKey, Find("Interact / Takedown").GetVKeyCode());
				Assert.Equal(otherText, interactButton.ButtonText);
				Assert.Equal(otherKey, counterSecondary.GetVKeyCode());
				Assert.Equal(0x46, Find("Special Takedown").GetVKeyCode());
				Assert.Equal(new[] { true, false, false }, Find("Special Takedown").GetModifiers());
			}
		}

		/// <summary>
		/// The dialog takes the first key that UnKeys has (Tab it has not, so Z follows); Shift,
		/// Ctrl and Alt only where modifiers are allowed; a modifier released on its own is the
		/// key itself.
		/// </summary>
		[Theory]
		[InlineData(Keys.E, true, 0x45, false, false, false)]
		[InlineData(Keys.E | Keys.Shift | Keys.Control | Keys.Alt, true, 0x45, true, true, true)]
		[InlineData(Keys.E | Keys.Control, false, 0x45, false, false, false)]
		[InlineData(Keys.ShiftKey | Keys.Shift, true, 0xA0, false, false, false)]
		[InlineData(Keys.Tab, true, 0x5A, false, false, false)]
		public void DialogTakesTheNextKey(Keys keys, bool allowModifiers, int vKey, bool shift, bool ctrl, bool alt)
		{
			using (TestEnv.Start())
			using (GetKey dialog = new GetKey())
			{
				dialog.Initialise(0x52, new[] { false, true, false }, "Counter", allowModifiers);
				dialog.Press(keys);
				dialog.Press(Keys.Z);

				Assert.Equal(DialogResult.OK, dialog.DialogResult);
				Assert.Equal(vKey, dialog.GetVKeyCode());
				Assert.Equal(new[] { shift, ctrl, alt }, dialog.GetModifiers());
			}
		}

		[Theory]
		[InlineData(MouseButtons.Middle, 0x04)]
		[InlineData(MouseButtons.XButton2, 0x06)]
		public void DialogTakesAMouseButton(MouseButtons button, int vKey)
		{
			using (TestEnv.Start())
			using (GetKey dialog = new GetKey())
			{
				dialog.Initialise(0x52, new[] { false, true, false }, "Counter", true);
				dialog.Mouse(button);

				Assert.Equal(DialogResult.OK, dialog.DialogResult);
				Assert.Equal(vKey, dialog.GetVKeyCode());
				Assert.Equal(new[] { false, false, false }, dialog.GetModifiers());
			}
		}

		[Fact]
		public void CancelLeavesTheKeyAsItWas()
		{
			using (TestEnv.Start())
			using (GetKey dialog = new GetKey())
			{
				dialog.Initialise(0x52, new[] { false, true, false }, "Counter", true);
				dialog.Cancel();
				dialog.Press(Keys.E);

				Assert.Equal(DialogResult.Cancel, dialog.DialogResult);
				Assert.Equal(0x52, dialog.GetVKeyCode());
				Assert.Equal(new[] { false, true, false }, dialog.GetModifiers());
			}
		}

		/// <summary>
		/// Each page shows its category's rows; Previous wraps to the last page, where Quickfire's
		/// tall button spans the rows of its two members.
		/// </summary>
		[Fact]
		public void PagesShowOneCategoryEach()
		{
			using (FormControls form = TestEnv.Start())
			{
				form.Show();
				Assert.True(Label(form, "Movement").Visible);
				Assert.True(Label(form, "Move Forward").Visible);
				Assert.False(Label(form, "Strike").Visible);

				Click(Button(form, "< Previous"));

				Assert.True(Label(form, "Gadgets").Visible);
				Assert.False(Label(form, "Move Forward").Visible);
				ERG_BitmapButton quickfire = Button(form, "Q");
				Assert.Equal(Button(form, "1").Top, quickfire.Top);
				Assert.Equal(Button(form, "2").Bottom, quickfire.Bottom);
			}
		}

		[Fact]
		public void ResetRestoresOnlyThisPage()
		{
			using (FormControls form = TestEnv.Start())
			{
				form.Show();
				ERG_BitmapButton forwardButton = Button(form, "W");
				ClickAndPress(form, forwardButton, Keys.Z);
				Assert.Equal("Z", forwardButton.ButtonText);
				Find("Strike").SetVKeyCode(0x5A, new bool[3]);

				Click(Button(form, "Reset Page"));

				Assert.Equal(0x57, Find("Move Forward").GetVKeyCode());
				Assert.Equal("W", forwardButton.ButtonText);
				Assert.Equal(0x5A, Find("Strike").GetVKeyCode());
			}
		}
	}
}

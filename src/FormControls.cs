using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using BmLauncherUtils;

namespace BmLauncher
{
	/// <summary>
	/// The controls screen: one BindingControls row per primary and secondary binding, one page
	/// per category, and buttons to move between pages, reset the page to the defaults, save and
	/// close. Saving writes the user input file and both control-icon maps of the user game file.
	/// </summary>
	public class FormControls : Form
	{
		const int left = 40;
		const int rowsTop = 145;
		const int buttonHeight = 40;

		IniFile iniUserInput;
		IniFile iniUserGame;
		IniFile iniDefaultGame;

		List<BindingControls> rows = new List<BindingControls>();
		int page = 0;
		int pageCount = 0;
		ERG_BitmapLabel category;

		public FormControls(IniFile iniUserInput, IniFile iniUserGame, IniFile iniDefaultGame)
		{
			this.iniUserInput = iniUserInput;
			this.iniUserGame = iniUserGame;
			this.iniDefaultGame = iniDefaultGame;

			Text = Settings.GetLocaleString("CONTROLS_TITLE", "?");
			FormBorderStyle = FormBorderStyle.FixedSingle;
			MaximizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			BackColor = Color.FromArgb(24, 24, 28);

			// The i-th secondary binding pairs with the i-th primary.
			List<Binding> items = Settings.Bindings.GetItems();
			int count = items.Count / 2;
			for (int i = 0; i < count; i++)
			{
				pageCount = Math.Max(pageCount, items[i].GetCategory() + 1);
			}

			// Each page fills from the top; a group owner's tall button takes the place of its
			// members' primary buttons, in the rows that follow it, so it adds no row itself.
			int[] pageHeight = new int[pageCount];
			for (int i = 0; i < count; i++)
			{
				Binding binding = items[i];
				int c = binding.GetCategory();
				BindingControls row = new BindingControls(this, binding, items[i + count]);
				row.AddTo(this, c == page, left, rowsTop + pageHeight[c]);
				if (!binding.IsGroupOwner())
				{
					pageHeight[c] += BindingControls.controlHeight;
				}
				rows.Add(row);
			}

			int width = BindingControls.labelWidth + 2 * BindingControls.controlWidth;
			int primaryX = left + BindingControls.labelWidth;
			int secondaryX = primaryX + BindingControls.controlWidth;

			AddLabel(Settings.GetLocaleString("CONTROLS_TITLE", "?"), new Rectangle(left, 10, width, 40), Settings.GetButtonFont());
			category = AddLabel("", new Rectangle(left + BindingControls.controlWidth, 60, width - 2 * BindingControls.controlWidth, buttonHeight), Settings.GetButtonFont());
			AddButton("CONTROLS_PREV_PAGE", left, 60, delegate { ShowPage((page + pageCount - 1) % pageCount); });
			AddButton("CONTROLS_NEXT_PAGE", secondaryX, 60, delegate { ShowPage((page + 1) % pageCount); });
			AddLabel(Settings.GetLocaleString("CONTROLS_PRIMARY", "?"), new Rectangle(primaryX, 105, BindingControls.controlWidth, 35), Settings.GetControlFont());
			AddLabel(Settings.GetLocaleString("CONTROLS_SECONDARY", "?"), new Rectangle(secondaryX, 105, BindingControls.controlWidth, 35), Settings.GetControlFont());

			int buttonsTop = rowsTop + pageHeight.Max() + 20;
			AddButton("CONTROLS_RESET", left, buttonsTop, delegate { ResetPage(); });
			AddButton("CONTROLS_SAVE", left + width / 2 - BindingControls.controlWidth / 2, buttonsTop, delegate { Save(); });
			AddButton("CONTROLS_CLOSE", secondaryX, buttonsTop, delegate { Close(); });

			ClientSize = new Size(width + 2 * left, buttonsTop + buttonHeight + 20);
			ShowPage(0);
		}

		ERG_BitmapLabel AddLabel(string text, Rectangle bounds, Font font)
		{
			ERG_BitmapLabel label = new ERG_BitmapLabel();
			Settings.ApplyControlLabelStyle(label);
			label.Font = font;
			label.StringAlign = StringAlignment.Center;
			label.Text = text;
			label.Bounds = bounds;
			Controls.Add(label);
			return label;
		}

		void AddButton(string localeKey, int x, int y, EventHandler click)
		{
			ERG_BitmapButton button = new ERG_BitmapButton();
			Settings.ApplyDisplayButtonStyle(button, true);
			button.ButtonText = Settings.GetLocaleString(localeKey, "?");
			button.Bounds = new Rectangle(x, y, BindingControls.controlWidth, buttonHeight);
			button.Click += click;
			Controls.Add(button);
		}

		void ShowPage(int newPage)
		{
			page = newPage;
			foreach (BindingControls row in rows)
			{
				row.Visible = row.GetBinding().GetCategory() == page;
			}
			category.Text = Settings.GetLocaleString("CONTROLS_CATEGORY_" + page, "?");
		}

		void ResetPage()
		{
			Settings.ResetBindingsFromDefaults(page);
			foreach (BindingControls row in rows)
			{
				row.UpdateContents();
			}
		}

		void Save()
		{
			Settings.BindingsToINI(iniUserInput);
			iniUserInput.Write(true);
			Settings.UpdateUserGameIni(iniUserGame, iniDefaultGame, false);
			Settings.UpdateUserGameIni(iniUserGame, iniDefaultGame, true);
		}

		/// <summary>
		/// Dims the whole screen while the key dialog is open (disabled controls draw dimmed and
		/// take no input), and restores it after.
		/// </summary>
		public void DarkenControls(bool darken)
		{
			foreach (Control control in Controls)
			{
				control.Enabled = !darken;
			}
		}

		/// <summary>
		/// Turns every other binding on the same key with the same modifiers to Unbound.
		/// </summary>
		public void ClearDuplicates(Binding binding)
		{
			foreach (BindingControls row in rows)
			{
				foreach (Binding other in new Binding[] { row.GetBinding(), row.GetBindingSecondary() })
				{
					if (other != binding && other.KeyCodesEqual(binding) && other.GetModifiers().SequenceEqual(binding.GetModifiers()))
					{
						other.SetVKeyCode(0, new bool[3]);
						row.UpdateContents();
					}
				}
			}
		}
	}
}

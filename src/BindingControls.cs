/*
 * Builds one row of a key-binding editor: a right-aligned label and two buttons showing the
 * primary and secondary key, each with any modifiers. AddTo places the three controls left to
 * right on a form or panel. In a grouped binding, only the group owner adds the primary button,
 * and it is made tall enough to cover several rows. Clicking a button darkens the parent, opens a
 * modal FormGetKey, and stores the chosen key in the matching Binding. It then refreshes both
 * captions and, unless duplicates are allowed, asks the parent to clear other bindings using the
 * same key.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using BmLauncherUtils;

namespace BmLauncher
{
	public class BindingControls
	{
		public const int labelWidth = 300;
		public const int controlHeight = 37;
		public const int controlWidth = 200;

		bool visible = false;

		FormControls parent;

		Binding binding;
		Binding bindingSecondary;

		ERG_BitmapLabel label;
		ERG_BitmapButton buttonPrimary;
		ERG_BitmapButton buttonSecondary;

		private string MapVKeyToDisplayName(int vKeyCode)
		{
			// Converts the virtual-key code to a key name, then looks up its localized text,
			// passing "Un-assigned" as the default.
			string strKey = UnKeys.MapVKeyToUnKey(vKeyCode);
			return Settings.GetLocaleKeyString(strKey, "Un-assigned");
		}

		public BindingControls(FormControls parent, Binding binding, Binding bindingSecondary)
		{
			this.parent = parent;

			this.binding = binding;
			this.bindingSecondary = bindingSecondary;

			label = new ERG_BitmapLabel();
			label.Text = binding.DisplayName;
			label.Width =  labelWidth;
			label.Height = controlHeight;
			label.StringAlign = StringAlignment.Far;
			Settings.ApplyControlLabelStyle(label);

			buttonPrimary = new ERG_BitmapButton();
			buttonPrimary.MouseOverText = true;
			buttonPrimary.MouseOverTextColour = Color.Yellow;
			buttonPrimary.Width = controlWidth;
			if (binding.IsGroupOwner())
			{
				// The owner's single button spans the rows of the other group members, which add
				// no primary button of their own; for example, a group of size 4 gives 3 × 37 =
				// 111 pixels.
				buttonPrimary.Height = controlHeight * (binding.GetGroupSize() - 1);
			}
			else
			{
				buttonPrimary.Height = controlHeight;
			}

			buttonPrimary.Click += new EventHandler(ButtonPrimaryClick);
			Settings.ApplyControlButtonStyle(buttonPrimary, true);

			buttonSecondary = new ERG_BitmapButton();
			buttonSecondary.MouseOverText = true;
			buttonSecondary.MouseOverTextColour = Color.Yellow;
			buttonSecondary.Width = controlWidth;
			buttonSecondary.Height = controlHeight;
			buttonSecondary.Click += new EventHandler(ButtonSecondaryClick);
			Settings.ApplyControlButtonStyle(buttonSecondary, true);

			// Captions are set last because they depend on both bindings already being stored.
			UpdateContents();
		}

		public void UpdateContents()
		{
            // Localized key names may come wrapped in double quotes, so the quotes are trimmed
            // before the modifier prefix is added.
            char[] charsToTrim = "\"".ToCharArray();

            string modifierString = Binding.BuildModifierString(binding.GetModifiers());
            buttonPrimary.ButtonText = modifierString + MapVKeyToDisplayName(binding.GetVKeyCode()).Trim(charsToTrim);

            modifierString = Binding.BuildModifierString(bindingSecondary.GetModifiers());
            buttonSecondary.ButtonText = modifierString + MapVKeyToDisplayName(bindingSecondary.GetVKeyCode()).Trim(charsToTrim);
		}

		public Binding GetBinding() { return binding; }
		public Binding GetBindingSecondary() { return bindingSecondary; }

		public bool Visible
		{
			get 
			{
				return visible; 
			}
			set 
			{
				// Applies to all three controls, even ones that AddTo skipped for grouped
				// bindings.
				visible = value;

				label.Visible = visible;
				buttonPrimary.Visible = visible;
				buttonSecondary.Visible = visible;
			}
		}

		public void AddTo(Form panel, bool visible, int x, int y)
		{
			Visible = visible;

			if (!binding.IsGroupOwner())
			{
				panel.Controls.Add(label);
				// The label is nudged 8 pixels left and 4 pixels up from the row origin.
				label.Location = new Point(x - 8, y - 4);
			}
			// x advances by each control's width even when that control is not added, so columns
			// stay aligned: the primary button sits at x+300 and the secondary at x+500.
			x += label.Width;

			// Adds the primary button for ungrouped bindings (group index below zero) and for the
			// group owner; other group members are covered by the owner's tall button.
			if ((binding.GetGroupIndex() < 0) || binding.IsGroupOwner())
			{
				panel.Controls.Add(buttonPrimary);
				buttonPrimary.Location = new Point(x, y);
			}
			x += buttonPrimary.Width;

			if (!binding.IsGroupOwner())
			{
				panel.Controls.Add(buttonSecondary);
				buttonSecondary.Location = new Point(x, y);
			}
			x += buttonSecondary.Width;
		}

		public void AddTo(Panel panel, bool visible, int x, int y)
		{
			Visible = visible;

			if (!binding.IsGroupOwner())
			{
				panel.Controls.Add(label);
				label.Location = new Point(x - 8, y - 4);
			}
			x += label.Width;


			if ((binding.GetGroupIndex() < 0) || binding.IsGroupOwner())
			{
				panel.Controls.Add(buttonPrimary);
				buttonPrimary.Location = new Point(x, y);
			}
			x += buttonPrimary.Width;

			if (!binding.IsGroupOwner())
			{
				panel.Controls.Add(buttonSecondary);
				buttonSecondary.Location = new Point(x, y);
			}
			x += buttonSecondary.Width;
		}

		public void RemoveFrom(Panel panel)
		{
			// Removing a control that was never added leaves the collection unchanged, so all
			// three can be removed without checks.
			panel.Controls.Remove(label);
			panel.Controls.Remove(buttonPrimary);
			panel.Controls.Remove(buttonSecondary);
		}

		public void RemoveFrom(Form form)
		{
			form.Controls.Remove(label);
			form.Controls.Remove(buttonPrimary);
			form.Controls.Remove(buttonSecondary);
		}

		void ButtonPrimaryClick(Object sender, EventArgs e)
		{
			FormGetKey formGetKey = new FormGetKey();
			formGetKey.Initialise(binding.GetVKeyCode(), binding.GetModifiers(), binding.LongDisplayName, binding.AllowModifiers);
			parent.DarkenControls(true);
			// Only OK updates the binding; on cancel, the parent is still un-darkened and the
			// dialog disposed.
			if (formGetKey.ShowDialog() == DialogResult.OK)
			{
				binding.SetVKeyCode(formGetKey.GetVKeyCode(), formGetKey.GetModifiers());
				UpdateContents();

				// Duplicates are cleared after the new key is stored, so the parent can compare
				// against the updated binding.
				if (!Settings.AllowDuplicateBindings())
				{
					parent.ClearDuplicates(binding);
				}
			}
			parent.DarkenControls(false);
			formGetKey.Dispose();
		}

		void ButtonSecondaryClick(Object sender, EventArgs e)
		{
			FormGetKey formGetKey = new FormGetKey();
			// Fills the dialog with the secondary binding's current key and modifiers.
			formGetKey.Initialise(bindingSecondary.GetVKeyCode(), bindingSecondary.GetModifiers(), binding.LongDisplayName, binding.AllowModifiers);
			parent.DarkenControls(true);
			if (formGetKey.ShowDialog() == DialogResult.OK)
			{
				bindingSecondary.SetVKeyCode(formGetKey.GetVKeyCode(), formGetKey.GetModifiers());
				UpdateContents();

				if (!Settings.AllowDuplicateBindings())
				{
					parent.ClearDuplicates(bindingSecondary);
				}
			}
			parent.DarkenControls(false);
			formGetKey.Dispose();

		}
	}
}

using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace TorraNor.Drawing.Styles.Design
{
	/// <summary>
	/// A drop-down list for a boolean property that may also be not set:
	/// its items are "(not set)", true and false.
	/// </summary>
	internal class BooleanComboBox : CustomComboBox
	{
		public BooleanComboBox()
		{
			this.DropDownStyle = ComboBoxStyle.DropDownList;
			this.Items.AddRange(new object[] { TorraNor.Drawing.Design.Strings.DefaultString, true, false });
			this.SelectedIndex = 0;
		}

		/// <summary>
		/// The selected value: null when not set, otherwise a boxed bool.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public object Value
		{
			get
			{
				int index = this.SelectedIndex;
				// Index 0 is the not-set item, and -1 (nothing selected) also reads as not set;
				// either one returns null.
				if (index <= 0)
					return null;
				// Items 1 and 2 hold the boxed true and false, so this cast always succeeds.
				return (bool)this.Items[index];
			}
			set
			{
				if (value == null)
				{
					this.SelectedIndex = 0;
					return;
				}
				this.SelectedIndex = this.Items.IndexOf((bool)value);
			}
		}
	}
}

/*
 * Drop-down list restricted to the values of one enum type, optionally led by a default-string
 * entry meaning not set. Value maps that entry, or no selection, to null and other entries back to
 * enum values. LimitTo and EliminateInvalid narrow the list that EnumType filled. ProvideDefault
 * is only read when the item list is rebuilt, so it must be set before EnumType or LimitTo.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace TorraNor.Drawing.Styles.Design {
	internal class EnumComboBox : CustomComboBox {
		Type type;
		bool provideDefault;

		public EnumComboBox() {
			this.DropDownStyle = ComboBoxStyle.DropDownList;
			this.provideDefault = true;
		}
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Type EnumType {
			get {
				return this.type;
			}
			set {
				Check.ArgumentNotNull(value, "value");
				Check.Argument(value.IsEnum, "EnumType must be an enumeration.");
				this.type = value;
				this.Items.Clear();
				if (this.provideDefault) {
					this.Items.Add(TorraNor.Drawing.Design.Strings.DefaultString);
				}
				Array values = Enum.GetValues(this.type);
				foreach (object o in values) {
					this.Items.Add(o);
				}
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public object Value {
			get {
				// handle the default case:
				int index = this.SelectedIndex;
				// Index 0 is the default entry only when provideDefault is true; otherwise it is a
				// real enum value.
				if ((index < 0) || (index == 0 && this.provideDefault))
					return null;
				string s = this.Items[index].ToString();
				// Converts back by parsing the item's name text.
				return Enum.Parse(this.type, s);
			}
			set {
				if (value == null) {
					// With ProvideDefault false, this selects the first enum value.
					this.SelectedIndex = 0;
					return;
				}
				// A value not in the list, e.g. one dropped by LimitTo, leaves the selection
				// unchanged.
				if (this.Items.Contains(value))
					this.SelectedIndex = this.Items.IndexOf(value);
			}
		}

		[DefaultValue(true)]
		[Description("Specifies that a default value string should be provided (not set)")]
		public bool ProvideDefault {
			get {
				return this.provideDefault;
			}
			set {
				this.provideDefault = value;
			}
		}
		public void LimitTo(params object[] validEnums) {
			this.Items.Clear();
			if (this.provideDefault)
				this.Items.Add(TorraNor.Drawing.Design.Strings.DefaultString);
			foreach(object o in validEnums) {
				// Only values of exactly the current EnumType are kept; values of other enums are
				// skipped.
				if (o.GetType() == this.type)
					this.Items.Add(o);
			}		
		}
		
		public void EliminateInvalid(params object[] invalidEnums) {
			foreach(object o in invalidEnums) {
				this.Items.Remove(o);
			}		
		}
	}

}

namespace TorraNor.Drawing.Properties {
	using System;
	using System.Windows.Forms;


	/*/
	/// <summary>
	/// Identifies a <see cref="Element"/> as a <see cref="Control"/> wrapper.
	/// </summary>
	//*/
	[Serializable]
	internal sealed class ControlProperty: PropertyBase {
		
		static ControlProperty() {
			Key = CreateKey();
			SetTemplate(Key, new ControlProperty());
		}
		
		
		/*/
		/// <summary>
		/// Creates a new <see cref="ControlProperty"/>.
		/// </summary>
		//*/
		public ControlProperty() {
			// This default applies until a control is attached.
			dpi = Picture.DefaultDotsPerInch;
		}
		
		
		public override void Dispose() {
			// Unhooks from the parent, which must be a Picture, before the setter below releases
			// the control and lowers the active picture count.
			if (control != null)
				((Picture) Parent).UnhookControl(control);
			Control = null;
			mouseOverElement = null;
		}


		/*/
		/// <summary>
		/// The type key that identifies <see cref="ControlProperty"/> instances.
		/// </summary>
		//*/
		public static readonly int Key;


		protected internal override int TypeKey { get { return Key; } }


		/*/
		/// <summary>
		/// Gets the <see cref="Control"/>.
		/// </summary>
		//*/
		public Control Control {
			get { return control; }
			// The count changes only on null/non-null transitions, so swapping one control for
			// another leaves it unchanged.
			set {
				// the Display's timer updates a Picture while it is shown on a control
				if (control == null && value != null)
					Display.IncrementActivePictureCount();
				else if (control != null && value == null)
					Display.DecrementActivePictureCount();
				control = value;
				// The DPI is read from the new control's Graphics, which is disposed at once;
				// clearing the control keeps the last DPI.
				if (control != null)
					using (System.Drawing.Graphics graphics = control.CreateGraphics())
						dpi = new Scaling(graphics.DpiX, graphics.DpiY);
			}
		}
		
		private Control control;
		
		
		/*/
		/// <summary>
		/// The <see cref="Control"/> scroll position.  
		/// </summary>
		//*/
		public Vector ScrollPosition {
			get { return scrollPosition; }
			set { scrollPosition = value; }
		}
		
		private Vector scrollPosition;
		
		
		/*/
		/// <summary>
		/// Gets or sets the <see cref="Element"/> the mouse is currently hovering over.
		/// </summary>
		//*/
		public Element MouseOverElement {
			get { return mouseOverElement; }
			set {
				// Assigning the same element fires neither event; otherwise leave fires on the old
				// element before enter fires on the new one.
				if (mouseOverElement == value)
					return;
				if (mouseOverElement != null)
					mouseOverElement.OnMouseLeave(EventArgs.Empty);
				mouseOverElement = value;
				if (mouseOverElement != null)
					mouseOverElement.OnMouseEnter(EventArgs.Empty);
			}
		}
		
		private Element mouseOverElement;
		
		
		/*/
		/// <summary>
		/// Gets the device-dependent dots-per-inch value of the <see cref="Control"/> this <see cref="Picture"/> is an associated with.
		/// </summary>
		//*/
		public Scaling Dpi { get { return dpi; } }
		
		private Scaling dpi;


		/*/
		/// <summary>
		/// Copies the property to a new instance of the same type and returns it.
		/// </summary>
		/// <returns>
		/// A copy of the property.
		/// </returns>
		//*/
		public override PropertyBase Clone() {
			// Nothing is copied: the clone has no control, scroll position or hovered element, and
			// uses the default DPI.
			return new ControlProperty();
		}
	}
}

namespace TorraNor.Drawing.Properties {
	using System;
	using System.Drawing.Drawing2D;


	/*/
	/// <summary>
	/// Contains a customized area for mouse hit-test calculation.
	/// </summary>
	//*/
	[Serializable]
	internal sealed class HitPathProperty: PropertyBase {
		static HitPathProperty() {
			Key = CreateKey();
			SetTemplate(Key, new HitPathProperty());
		}


		public HitPathProperty() {
		}


		/// <summary>
		/// Both paths belong to this property; after they are disposed the fields are set to null,
		/// so calling Dispose a second time does nothing.
		/// </summary>
		public override void Dispose() {
			if (edgePath != null) {
				edgePath.Dispose();
				edgePath = null;
			}
			if (fillPath != null) {
				fillPath.Dispose();
				fillPath = null;
			}
		}


		/*/
		/// <summary>
		/// The type key that identifies <see cref="HitPathProperty"/> instances.
		/// </summary>
		//*/
		public static readonly int Key;


		protected internal override int TypeKey { get { return Key; } }


		/*/
		/// <summary>
		/// Gets or sets the hit <see cref="GraphicsPath"/> for the edge.  
		/// </summary>
		//*/
		public GraphicsPath EdgePath {
			get { return edgePath; }
			set { edgePath = value; }
		}
		
		private GraphicsPath edgePath;
		
		
		/*/
		/// <summary>
		/// Gets or sets the hit <see cref="GraphicsPath"/> for the fill interior.  
		/// </summary>
		//*/
		public GraphicsPath FillPath {
			get { return fillPath; }
			set { fillPath = value; }
		}
		
		private GraphicsPath fillPath;


		/*/
		/// <summary>
		/// Copies the property to a new instance of the same type and returns it.
		/// </summary>
		/// <returns>
		/// A copy of the property.
		/// </returns>
		//*/
		public override PropertyBase Clone() {
			// The clone starts with no paths, so two instances never share a GraphicsPath that
			// either one could dispose.
			return new HitPathProperty();
		}


		/// <summary>
		/// The property is visible on the context only between BeginPrepareDraw and EndPrepareDraw,
		/// which sets the context reference back to null.
		/// </summary>
		public override void BeginPrepareDraw(DrawContext context) {
			context.HitPathProperty = this;
		}


		public override void EndPrepareDraw(DrawContext context) {
			context.HitPathProperty = null;
		}
	}
}

namespace TorraNor.Drawing.Properties {
	using System;
	using System.Drawing;
	using System.Security.Permissions;


	/*/
	/// <summary>
	/// Contains a <see cref="RectangleF"/> instance.
	/// </summary>
	//*/
	[Serializable]
	internal sealed class RectangleProperty: PropertyBase {
		static RectangleProperty() {
			Key = CreateKey();
			SetTemplate(Key, new RectangleProperty());
		}


		/*/
		/// <summary>
		/// Creates a new <see cref="RectangleProperty"/>.
		/// </summary>
		//*/
		public RectangleProperty(): this(RectangleF.Empty) {
		}


		/*/
		/// <summary>
		/// Creates a new <see cref="RectangleProperty"/> with the specified <see cref="RectangleF"/>.
		/// </summary>
		/// <param name="rectangleF">
		/// A <see cref="RectangleF"/> to initialize the new instance from.
		/// </param>
		//*/
		public RectangleProperty(RectangleF rectangleF) {
			// The parameterless constructor passes RectangleF.Empty, so a new property has zero
			// location and zero size.
			this.rectangleF = rectangleF;
		}


		/*/
		/// <summary>
		/// Creates a new <see cref="RectangleProperty"/> as a copy of the specified original.
		/// </summary>
		/// <param name="original">
		/// An <see cref="RectangleProperty"/> to initialize the new instance from.
		/// </param>
		//*/
		public RectangleProperty(RectangleProperty original) {
			// RectangleF is a struct, so the copy is independent of the original.
			rectangleF = original.rectangleF;
		}


		/*/
		/// <summary>
		/// The type key that identifies <see cref="RectangleProperty"/> instances.
		/// </summary>
		//*/
		public static readonly int Key;


		protected internal override int TypeKey { get { return Key; } }


		/*/
		/// <summary>
		/// Gets or sets the location of the <see cref="Element"/>.
		/// </summary>
		//*/
		public Vector Location {
			// Location and Size read and write parts of the same stored rectangle: setting one
			// leaves the other unchanged. None of these setters raises a change notification.
			get { return (Vector) rectangleF.Location; }
			set { rectangleF.Location = value; }
		}
		
		
		/*/
		/// <summary>
		/// Gets or sets the size of the <see cref="Element"/>.
		/// </summary>
		//*/
		public FSize Size {
			get { return (FSize) rectangleF.Size; }
			set { rectangleF.Size = value; }
		}
		
		
		/*/
		/// <summary>
		/// Gets or sets the <see cref="RectangleF"/> of the <see cref="Element"/>.
		/// </summary>
		//*/
		public RectangleF RectangleF {
			get { return rectangleF; }
			set { rectangleF = value; }
		}
		
		private RectangleF rectangleF;


		/*/
		/// <summary>
		/// Copies the property to a new instance of the same type and returns it.
		/// </summary>
		/// <returns>
		/// A copy of the property.
		/// </returns>
		//*/
		public override PropertyBase Clone() {
			// The copy constructor duplicates the rectangle value, so changes to the clone never
			// affect the source.
			return new RectangleProperty(this);
		}
	}
}

namespace TorraNor.Drawing.Properties {
	using System;


	/*/
	/// <summary>
	/// Contains an optional name and a tag value.
	/// </summary>
	//*/
	[Serializable]
	internal sealed class NameTagProperty: PropertyBase {
		static NameTagProperty() {
			Key = CreateKey();
			SetTemplate(Key, new NameTagProperty());
		}


		/*/
		/// <summary>
		/// Creates a new <see cref="NameTagProperty"/>.
		/// </summary>
		//*/
		public NameTagProperty() {
			// Name starts as an empty string rather than null, and Tag starts as null.
			name = "";
		}


		/*/
		/// <summary>
		/// Creates a new <see cref="NameTagProperty"/> as a copy of the specified original.
		/// </summary>
		/// <param name="original">
		/// Another <see cref="NameTagProperty"/> to initialize the new instance from.
		/// </param>
		//*/
		private NameTagProperty(NameTagProperty original) {
			// This is a shallow copy: the original and the copy reference the same Tag object.
			// Sharing the name string is harmless because strings are immutable.
			name = original.name;
			tag = original.tag;
		}


		/*/
		/// <summary>
		/// The type key that identifies <see cref="NameTagProperty"/> instances.
		/// </summary>
		//*/
		public static readonly int Key;


		protected internal override int TypeKey { get { return Key; } }


		/*/
		/// <summary>
		/// Gets or sets the name of the element.
		/// </summary>
		//*/
		public string Name {
			get { return name; }
			// The setter accepts null, so Name can still become null after construction.
			set { name = value; }
		}
		
		private string name;
		
		
		/*/
		/// <summary>
		/// Gets or sets the tag value of the element.
		/// </summary>
		//*/
		public object Tag {
			get { return tag; }
			set { tag = value; }
		}
		
		private object tag;


		/*/
		/// <summary>
		/// Copies the property to a new instance of the same type and returns it.
		/// </summary>
		/// <returns>
		/// A copy of the property.
		/// </returns>
		//*/
		public override PropertyBase Clone() {
			return new NameTagProperty(this);
		}
	}
}

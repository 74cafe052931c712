namespace TorraNor.Drawing.Properties {
	using System;
	using System.ComponentModel;


	/*/
	/// <summary>
	/// Contains design-time related events.
	/// </summary>
	//*/
	[Serializable]
	internal sealed class DesignTimeProperty: PropertyBase {
		static DesignTimeProperty() {
			Key = CreateKey();
			SetTemplate(Key, new DesignTimeProperty());
		}


		/*/
		/// <summary>
		/// The type key that identifies <see cref="DesignTimeProperty"/> instances.
		/// </summary>
		//*/
		public static readonly int Key;


		protected internal override int TypeKey { get { return Key; } }


		/*/
		/// <summary>
		/// Gets or sets the designer host.
		/// </summary>
		//*/
		public ISite Site {
			get { return site; }
			set { site = value; }
		}
		
		private ISite site;


		public event EventHandler ElementDisposed;
		
		
		/// <summary>
		/// The disposed element, not this property, is passed as the event sender.
		/// </summary>
		public void RaiseElementDisposed(Element element) {
			if (ElementDisposed != null)
				ElementDisposed(element, EventArgs.Empty);
		}


		/*/
		/// <summary>
		/// Copies the property to a new instance of the same type and returns it.
		/// </summary>
		/// <returns>
		/// A copy of the property.
		/// </returns>
		//*/
		public override PropertyBase Clone() {
			// The clone starts without a site or any ElementDisposed handlers, so a copied element
			// never inherits the designer hookups of its source.
			return new DesignTimeProperty();
		}
	}
}

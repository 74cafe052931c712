namespace TorraNor.Drawing.Design {
	/// <summary>
	/// Converts <see cref="FSize"/> values to and from strings ("width, height" with the culture's list
	/// separator) and to InstanceDescriptors for code serialization.
	/// </summary>
	public class FSizeConverter : FloatPairConverter {
		/// <summary>
		/// FSize must provide Width and Height, and a (float, float) constructor taking them in
		/// that order.
		/// </summary>
		public FSizeConverter() : base(typeof(FSize), "Width", "Height") {
		}
	}
}

namespace TorraNor.Drawing.Design
{
	/// <summary>
	/// Converts <see cref="Vector"/> values to and from strings ("x, y" with the culture's list
	/// separator) and to InstanceDescriptors for code serialization.
	/// </summary>
	public class VectorConverter : FloatPairConverter
	{
		/// <summary>
		/// Registers Vector with its two float members, X first and then Y.
		/// </summary>
		public VectorConverter() : base(typeof(Vector), "X", "Y")
		{
		}
	}
}

namespace TorraNor.Drawing.Design
{
	/// <summary>
	/// Converts <see cref="Scaling"/> values to and from strings ("x, y" with the culture's list
	/// separator) and to InstanceDescriptors for code serialization.
	/// </summary>
	public class ScalingConverter : FloatPairConverter
	{
		/// <summary>
		/// X and Y are the Scaling property names used as the pair's first and second values.
		/// </summary>
		public ScalingConverter() : base(typeof(Scaling), "X", "Y")
		{
		}
	}
}

namespace TorraNor.Drawing
{
	/// <summary>
	/// The kind of an event registered with <see cref="ElementEventHelper"/>.
	/// </summary>
	internal enum EventTypes
	{
		/// <summary>A mouse event.</summary>
		Mouse,
		/// <summary>An event raised while drawing.</summary>
		Draw
	}
}

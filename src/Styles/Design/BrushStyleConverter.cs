using System;

namespace TorraNor.Drawing.Styles.Design {
	/// <summary>
	/// Base TypeConverter of the BrushStyles (solid, hatch, linear gradient, texture).
	/// </summary>
	public abstract class BrushStyleConverter : SubStyleConverter {
	}
}

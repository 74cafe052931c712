namespace TorraNor.Drawing.Styles
{
	// Summary:
	//     Designates the caps and joins that can be used in a rendering operation.
	internal enum LineCapData
	{
		// Summary:
		//     Defines the caps and joins that can be used in a rendering operation.
		Flat,
		// Summary:
		//     Specifies a square cap that overhangs the end of the line. The area of the
		//     cap is equal to half the height and the width of the line.
		Square,
		// Summary:
		//     Specifies a circular cap that overhangs the end of the line. The diameter
		//     of the cap is equal to the width of the line.
		Round,
		// Summary:
		//     Specifies a triangular cap that overhangs the end of the line. The base of
		//     the triangular cap is as wide as the line, and the height is equal to the
		//     width of the line.
		Triangle,
		/// <summary>
		/// Each anchor value is four above its matching cap, e.g. Flat is 0 and NoAnchor 4,
		/// Triangle 3 and DiamondAnchor 7.
		/// </summary>
		NoAnchor,              // corresponds to flat cap
		SquareAnchor,          // corresponds to square cap
		RoundAnchor,           // corresponds to round cap
		DiamondAnchor,         // corresponds to triangle cap
		ArrowAnchor,           // no corresponding cap type
		Custom,                // custom cap
		/// <summary>
		/// Max aliases Custom, the highest value (9), marking the top of the range.
		/// </summary>
		Max = Custom,
	}
}
